/*
 * Cycles localized help messages on the attached Text. The list is fetched from MasterClient once
 * and kept in the static Messages, so later enables and other instances skip the request. Each
 * pass shuffles the list, and each message fades in over about a second, holds for ShowTime
 * seconds, fades out, then leaves a one-second gap.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class HelpText : MonoBehaviour {
    public float ShowTime = 4;
    private Text Text;
    private Color ShowColor, HideColor;
    private MasterClient MasterClient = new MasterClient();

    private void OnEnable() {
        Text = GetComponent<Text>();
        ShowColor = Text.color;
        ShowColor.a = 1f;
        HideColor = new Color(ShowColor.r, ShowColor.g, ShowColor.b, 0);
        Text.color = HideColor;

        if (Messages == null) {
            StartCoroutine(MasterClient.GetMessages(GameData.Language, (resp) => {
                Messages = resp.Messages;
                StartCoroutine(CicleMessages());
            }, null));
        } else {
            StartCoroutine(CicleMessages());
        }
    }

    IEnumerator CicleMessages() {
        while (true) {
            // Ordering by a fresh random key gives a new shuffle on every pass.
            IOrderedEnumerable<string> sortedMsg = Messages.OrderBy(m => UnityEngine.Random.value);

            foreach (string msg in sortedMsg) {
                Text.text = msg;

                for (float i = 0f; i < 1; i += Time.smoothDeltaTime) {
                    Text.color = Color.Lerp(HideColor, ShowColor, i);
                    yield return null;
                }

                // The fade loop stops before i reaches 1, so the color is snapped to its end
                // value.
                Text.color = ShowColor;
                yield return new WaitForSeconds(ShowTime);
                for (float i = 0f; i < 1; i += Time.smoothDeltaTime) {
                    Text.color = Color.Lerp(ShowColor, HideColor, i);
                    yield return null;
                }

                Text.color = HideColor;
                yield return new WaitForSeconds(1f);
            }
            // With an empty list the foreach does nothing, so this yield keeps the endless loop
            // from running without yielding.
            yield return null;
        }
    }

    static List<string> Messages = null;
}
