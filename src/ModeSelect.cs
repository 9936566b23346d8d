/*
 * A mode selection panel with an optional watch-ad toggle. On a choice, it reports the mode and a
 * doubled-units flag to the callback given to ShowModeSelect, then hides itself and shows the main
 * menu.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class ModeSelect : MonoBehaviour
{
	public Toggle WatchAdToggle;
	public DefaulUiAnim MainMenuAnim;
	private IUIAnim _myAnim;
	private Action<Game.GameMode, bool> _onSelected;

	// Use this for initialization
	void Start()
	{
		_myAnim = GetComponent<IUIAnim>();
	}

	public void ShowModeSelect(Action<Game.GameMode, bool> onSelected)
	{
		_onSelected = onSelected;
		WatchAdToggle.isOn = Advertisement.IsReady();
		WatchAdToggle.gameObject.SetActive(WatchAdToggle.isOn);
		if (GameData.FirstRun)
		{
			WatchAdToggle.gameObject.SetActive(false);
		}
		_myAnim.SetAnim(true);
	}

	public void SelectMode(int mode)
	{
		var m = (Game.GameMode) mode;
		// Units are doubled on the first run, or when a shown ad finishes. In the ad case the
		// callback fires from the ad result, after this panel has already closed.
		if (WatchAdToggle.isOn && !GameData.FirstRun)
		{
			var so = new ShowOptions
			{
				resultCallback = result =>
				{
					_onSelected?.Invoke(m, result == ShowResult.Finished);
				}
			};
			Advertisement.Show(so);
			FBAnalytics.Instance?.ShowAd();
		}
		else
		{
			_onSelected?.Invoke(m, GameData.FirstRun);
		}
		_myAnim.SetAnim(false);
		MainMenuAnim.SetAnim(true);
	}
}
