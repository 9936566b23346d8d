/*
 * A reusable yes/no or OK dialog: it stores the callbacks for its button handlers and shows or
 * hides itself through the IUIAnim component found at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageBox : MonoBehaviour {
	public Text MessageText;
	public GameObject YesButton, NoButton;
	public GameObject OkButton;
	private IUIAnim anim;

	private System.Action aYes;
	private System.Action aNo;

	void Start () {
		anim = GetComponent<IUIAnim>();
	}

	public void ShowYesNo(string text, System.Action yes, System.Action no = null) {
		MessageText.text = text;
		aYes = yes;
		aNo = no;
		YesButton.SetActive(true);
		NoButton.SetActive(true);
		OkButton.SetActive(false);
		anim.SetAnim(true);
	}

	public void ShowOk(string text, System.Action ok) {
		MessageText.text = text;
		aYes = ok;
		YesButton.SetActive(false);
		NoButton.SetActive(false);
		OkButton.SetActive(true);
		anim.SetAnim(true);
	}

	public void Yes() {
		anim.SetAnim(false);
		// The action is cleared before it runs, so a callback that opens the dialog again keeps
		// its newly stored action.
		var yes = aYes;
		aYes = null;
		yes?.Invoke();
	}

	public void No() {
		anim.SetAnim(false);
		var no = aNo;
		aNo = null;
		no?.Invoke();
	}
}
