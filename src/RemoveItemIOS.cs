/*
 * On iPhone this removes its whole GameObject; on any other platform it removes only this
 * component, keeping the object.
 */
using UnityEngine;

public class RemoveItemIOS : MonoBehaviour
{
    private void Awake()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            Destroy(gameObject);
        else
            Destroy(this);
    }
}
