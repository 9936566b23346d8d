/*
 * An account recovery panel: it displays a code for the stored account and sends a typed code to
 * the master server. A successful restore stores the returned id and key and reloads the main menu
 * scene. A failed request shows a message whose OK button clears and unlocks the input.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RestoreAccount : MonoBehaviour
{
	public InputField CodeInput;
	public Text CodeShow;
	public Button SendButton;
	public DefaulUiAnim PrevMenuAnim;
	public LoadingUiAnim LoadingUI;
	public MessageBox MessageBox;
	private IUIAnim UIAnim;
	private MasterClient MasterClient = new MasterClient();

	// Use this for initialization
	void Start()
	{
		UIAnim = GetComponent<IUIAnim>();
	}
	public void Show()
	{
		UIAnim.SetAnim(true);
		var bytes = System.Guid.Parse(GameData.UserKey).ToByteArray();
		// The code is the first key byte as two hex digits, then the user id in hex, then the
		// second key byte. Example: id 300 gives the middle part 12C.
		CodeShow.text = string.Format("{0}-{1}-{2}", bytes[0].ToString("X2"), GameData.UserId.ToString("X"), bytes[1].ToString("X2"));
		CodeEdit();
	}

	public void CodeEdit()
	{
		SendButton.interactable = !string.IsNullOrWhiteSpace(CodeInput.text);
	}
	public void Send()
	{
		var str = CodeInput.text;
		if (string.IsNullOrWhiteSpace(str))
		{
			return;
		}

		// The input stays locked until EnableButton runs after a failure, or until the scene
		// reloads after a success.
		CodeInput.readOnly = true;
		SendButton.interactable = false;
		StartCoroutine(MasterClient.Restore(str, resp =>
		{
			if (resp.Success)
			{
				GameData.UserId = resp.UserId;
				GameData.UserKey = resp.UserKey;
				FBAnalytics.Instance?.Register("restore");
				StartCoroutine(ReloadGame());
			}
			else
			{
				MessageBox.ShowOk(Localization.Instance["restore_err"], EnableButton);
			}
		}, err =>
		{
			MessageBox.ShowOk(Localization.Instance["restore_err"], EnableButton);
		}));
	}

	IEnumerator ReloadGame()
	{
		LoadingUI.SetAnim(true);
		yield return new WaitForSeconds(1f);
		SceneManager.LoadScene("MainMenu");
	}

	void EnableButton()
	{
		CodeInput.text = string.Empty;
		CodeInput.readOnly = false;
		SendButton.interactable = true;
	}

	public void Hide()
	{
		EnableButton();
		UIAnim.SetAnim(false);
		PrevMenuAnim.SetAnim(true);
	}
}
