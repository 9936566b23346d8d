using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class LocalizedText : MonoBehaviour {
    public string Text;

    // Use this for initialization
    private void Start () {
        if (Application.isPlaying) {
            Text loc = GetComponent<Text> ();
            loc.text = Localization.Instance[Text];
            Destroy (this);
        }
    }

    // Update is called once per frame
    private void Update () {
        Text loc = GetComponent<Text>();
        loc.text = FindObjectOfType<Localization>()[Text];
    }
}
