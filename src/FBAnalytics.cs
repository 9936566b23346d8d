/*
 * Keeps one Facebook SDK event reporter alive across scene loads. Awake destroys any later
 * duplicate, then either initializes the SDK or, if it is already initialized, activates the app.
 * The game start, game end and ad methods log nothing until initialization has succeeded, while
 * Register and BuySkin send their event parameters directly.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;

public class FBAnalytics : MonoBehaviour
{
	private static FBAnalytics _instance;
	public static FBAnalytics Instance { get { return _instance; } }

	private void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		DontDestroyOnLoad(this);

		if (!FB.IsInitialized)
		{
			FB.Init(InitCallback);
		}
		else
		{
			FB.ActivateApp();
		}
	}

	private void InitCallback()
	{
		if (FB.IsInitialized)
		{
			FB.ActivateApp();
		}
		else
		{
			Debug.Log("Failed to Initialize the Facebook SDK");
		}
	}

	public void GameStart()
	{
		if (FB.IsInitialized)
		{
			FB.LogAppEvent("game_start");
		}
	}

	public void GameEnd()
	{
		if (FB.IsInitialized)
		{
			FB.LogAppEvent("game_end");
		}
	}

	public void GameEndEndless()
	{
		if (FB.IsInitialized)
		{
			FB.LogAppEvent("game_end_endless");
		}
	}

	public void ShowAd()
	{
		if (FB.IsInitialized)
		{
			FB.LogAppEvent("rewarded_shown");
		}
	}

	public void Register(string method = "new")
	{
		var dic = new Dictionary<string, object>
		{
			["fb_registration_method"] = method
		};
		FB.LogAppEvent("fb_mobile_complete_registration", null, dic);
	}

	public void BuySkin(long skinId, double price)
	{
		var dicSkin = new Dictionary<string, object>
		{
			["fb_content_id"] = skinId,
			["fb_content_type"] = "skin"
		};
		// The price is cast to float and sent as the event's summed value, with the skin id and
		// content type as parameters.
		FB.LogAppEvent("fb_mobile_spent_credits", (float)price, dicSkin);
	}
}
