using UnityEngine;

public class RemoveItemIOS : MonoBehaviour
{
    private void Awake()
    {
        Destroy(this);
    }
}
