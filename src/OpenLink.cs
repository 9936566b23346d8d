/*
 * Opens the URL held in Link when Open is called.
 */
using UnityEngine;

public class OpenLink : MonoBehaviour {
	public string Link = string.Empty;

	public void Open() {
		Application.OpenURL(Link);
	}
}
