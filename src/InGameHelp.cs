/*
 * Shows one hint on the attached Text by fading it in, holding it for ShowTime seconds, fading it
 * out, then disabling the Text. Each fade steps at twice the frame time, so it lasts about half a
 * second.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (Text))]
public class InGameHelp : MonoBehaviour {
    private Text HelpText;
    private Coroutine MyCoroutine;
    private Color ShowColor, HideColor;
    public float ShowTime = 1.5f;

    void Awake () {
        HelpText = GetComponent<Text> ();
        ShowColor = HelpText.color;
        HideColor = new Color (ShowColor.r, ShowColor.g, ShowColor.b, 0);
        HelpText.enabled = false;
    }

    public void ShowHelp (string text) {
        // A running fade is stopped so the new hint restarts from transparent and is not cleared
        // by the old coroutine.
        if (MyCoroutine != null) {
            StopCoroutine (MyCoroutine);
        }
        HelpText.enabled = true;
        HelpText.text = text;
        HelpText.color = HideColor;
        MyCoroutine = StartCoroutine (ShowCoroutine ());
    }

    IEnumerator ShowCoroutine () {
        for (float i = 0f; i < 1; i += Time.smoothDeltaTime * 2) {
            HelpText.color = Color.Lerp (HideColor, ShowColor, i);
            yield return null;
        }
        yield return new WaitForSeconds (ShowTime);
        for (float i = 0f; i < 1; i += Time.smoothDeltaTime * 2) {
            HelpText.color = Color.Lerp (ShowColor, HideColor, i);
            yield return null;
        }
        HelpText.enabled = false;
    }
}
