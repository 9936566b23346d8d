/*
 * Runs the main menu scene: it either opens registration or loads the player's statistics from the
 * master server. After a mode is chosen, a coroutine polls for a game server every five seconds
 * and connects a GameClient to the first address returned. A disconnect before that connection
 * succeeds restarts polling unless StopFind has run, and a successful connection loads the game
 * scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
	public DefaulUiAnim RegisterMenu;
	public DefaulUiAnim MainMenuPanel;
	public LoadingUiAnim LoadingScreen;
	public Image FirstRunScreen;

	/// <summary>
	/// Static, so it survives scene reloads: the one-second splash appears only on the first menu
	/// load of the process.
	/// </summary>
	private static bool FirstRun = true;

	public InputField NameField;
	public Text MenuName;
	public Text ProfileName;
	public Text MenuWorldPlace;

	public Text AvgAliveTimeValue;
	public Text AvgPlaceValue;
	public Text AvgDamageDealValue;
	public Text AvgUnitKillValue;
	public Text AvgUnitRiseValue;
	public Text AvgDamageReceiveValue;

	public Text TotalAliveTimeValue;
	public Text WorldPlaceValue;
	public Text TotalDamageDealValue;
	public Text TotalUnitKillValue;
	public Text TotalUnitRiseValue;
	public Text TotalDamageReceiveValue;
	public Text TotalWinCount;
	public Text TotalGameCount;

	public GameObject PlayGreen;
	public GameObject PlayRed;
	public ModeSelect ModeSelect;
	public MessageBox MessageBox;
	private MasterClient _masterClient;
	private Coroutine _fGameRoutine;
	private bool _doubleUnits;
	private Game.GameMode _gameMode;

	private bool _needFindGame = true;
	private float _openTime = 0f;
	
	void Awake()
	{
		_masterClient = new MasterClient();
	}

	IEnumerator Start()
	{
		if (FirstRun) {
			FirstRun = false;
			FirstRunScreen.enabled = true;
			LoadingScreen.SetAnim(false);
			LoadingScreen.SetAnim(true);
			yield return new WaitForSeconds(1f);
			FirstRunScreen.enabled = false;
		}
		
		// A negative stored id leads to registration instead of a status request.
		if (GameData.UserId < 0)
		{
			RegisterMenu.SetAnim(true);
			LoadingScreen.SetAnim(false);
		}
		else
		{
			StartCoroutine(_masterClient.GetUserStatus(GameData.UserId, status =>
			{
				Debug.Log(string.Format("UserId: {0}", GameData.UserId));
				ParseUserStatus(status);
				LoadingScreen.SetAnim(false);
				MainMenuPanel.SetAnim(true);

				// Asks for a review only after a finish in places 1 to 5, and only until it is
				// accepted. Declining resets LastPlace to 0, so the prompt waits until LastPlace
				// is set into that range again.
				if (!GameData.Review && GameData.LastPlace > 0 && GameData.LastPlace <= 5)
				{
					MessageBox.ShowYesNo(Localization.Instance["review"], () =>
					{
						GameData.Review = true;
						Application.OpenURL("https://play.google.com/store/apps/details?id=com.Ralretra.BattleRoyale");
					}, () => { GameData.LastPlace = 0; });
				}
			}, err =>
			{
				// An error text of "empty" is handled like having no account. Any other error
				// offers a retry that reruns Start, now without the splash, or quits.
				if (err == "empty")
				{
					RegisterMenu.SetAnim(true);
					LoadingScreen.SetAnim(false);
				}
				else
				{
					MessageBox.ShowYesNo(string.Format("{0}\n{1}", err, Localization.Instance["no_connection_try_again"]), () => { StartCoroutine(Start()); }, () => { Application.Quit(); });
				}
			}));
		}
	}

	public void RegisterClick()
	{
		var name = NameField.text;
		// Blank names are ignored silently, and names over 16 characters get a warning and are not
		// sent.
		if (string.IsNullOrWhiteSpace(name))
		{
			return;
		}
		if (name.Length > 16)
		{
			MessageBox.ShowOk(Localization.Instance["name_warning"], null);
			return;
		}

		RegisterMenu.SetAnim(false);
		LoadingScreen.SetAnim(true);

		StartCoroutine(_masterClient.Register(name, reg =>
		{
			Debug.Log(string.Format("UserId: {0}", reg.UserId));
			GameData.UserId = reg.UserId;
			GameData.UserKey = reg.UserKey;
			FBAnalytics.Instance?.Register();
			// Reloading the scene reruns Start, which now finds the stored id and fetches the new
			// user's status.
			StartCoroutine(ReloadMenu());
		}, err =>
		{
			MessageBox.ShowYesNo(string.Format("{0}\n{1}", err, Localization.Instance["no_connection_try_again"]), () => { RegisterClick(); }, () => { Application.Quit(); });
		}));
	}

	IEnumerator ReloadMenu()
	{
		yield return new WaitForSeconds(1f);
		SceneManager.LoadScene("MainMenu");
	}

	void ParseUserStatus(MasterReqResp.RespUserStatus status)
	{
		MenuName.text = ProfileName.text = status.UserName;
		// A rating of zero or less means no place, shown as dashes here and as the localized "no"
		// text in the profile.
		MenuWorldPlace.text = status.Rating > 0 ? string.Format("#{0}", status.Rating.ToString()) : "----";
		WorldPlaceValue.text = status.Rating > 0 ? status.Rating.ToString() : Localization.Instance["no"];
		GameData.LastWorldPlace = status.Rating;

		AvgAliveTimeValue.text = status.AvgAliveTime.ToString("f1");
		AvgDamageDealValue.text = status.AvgDamageDeal.ToString("f1");
		AvgDamageReceiveValue.text = status.AvgDamageReceive.ToString("f1");
		AvgPlaceValue.text = status.AvgPlace < 1 ? Localization.Instance["no"] : status.AvgPlace.ToString("f1");
		AvgUnitKillValue.text = status.AvgUnitKill.ToString("f1");
		AvgUnitRiseValue.text = status.AvgUnitRise.ToString("f1");

		// TotalAliveTime is in seconds and is converted to milliseconds for the TimeSpan. Example:
		// 3725.4 becomes 3725400 ms, shown as 1:02:05; hours come from TotalHours, so they are not
		// capped at 23.
		var totalTime = new TimeSpan(0, 0, 0, 0, (int) (status.TotalAliveTime*1000));
		TotalAliveTimeValue.text = string.Format("{0}:{1}:{2}", (int) totalTime.TotalHours, totalTime.Minutes.ToString("d2"), totalTime.Seconds.ToString("d2"));
		TotalDamageDealValue.text = status.TotalDamageDeal.ToString("f1");
		TotalDamageReceiveValue.text = status.TotalDamageReceive.ToString("f1");
		TotalUnitKillValue.text = status.TotalUnitKill.ToString();
		TotalUnitRiseValue.text = status.TotalUnitRise.ToString();
		TotalWinCount.text = status.WinCount.ToString();
		TotalGameCount.text = status.GameCount.ToString();
	}

	public void FindGame()
	{
		MainMenuPanel.SetAnim(false);
		// The search starts only when the mode panel calls back with a mode and the doubled-units
		// flag.
		ModeSelect.ShowModeSelect((mode, doub) =>
		{
			_doubleUnits = doub;
			_gameMode = mode;
			_fGameRoutine = StartCoroutine(FindGameCoroutine());
		});
	}

	public void StopFind()
	{
		PlayGreen.SetActive(true);
		PlayRed.SetActive(false);
		_needFindGame = false;

		if (_fGameRoutine != null)
		{
			StopCoroutine(_fGameRoutine);
			_fGameRoutine = null;
		}
	}

	IEnumerator FindGameCoroutine()
	{
		PlayGreen.SetActive(false);
		PlayRed.SetActive(true);
		_needFindGame = true;

		while (true)
		{
			MasterReqResp.RespServer resp = null;
			// On an error, resp stays null, so the loop waits five seconds and asks again.
			yield return _masterClient.FindServer(GameData.UserId, GameData.UserKey, "Release_v0.2", _doubleUnits, _gameMode, r =>
			{
				resp = r;
			}, e =>
			{
				Debug.LogError(string.Format("Find Game Error: {0}", e));
			});

			if(!string.IsNullOrEmpty(resp?.Address))
			{
				Debug.Log(string.Format("Found server: {0}:{1}", resp.Address, resp.Port));
				var client = GameClient.MakeInstance();
				client.OnConnected += Client_OnConnected;
				client.OnDisconnected += Client_OnDisconnected;
				client.Connect(resp.Address, resp.Port);
				break;
			}

			Debug.Log("Server not found");
			yield return new WaitForSeconds(5);
		}
	}

	private void Client_OnDisconnected()
	{
		// Resumes polling after a failed connection unless StopFind cleared the flag.
		if (_needFindGame)
		{
			_fGameRoutine = StartCoroutine(FindGameCoroutine());
		}
	}

	private void Client_OnConnected()
	{
		_needFindGame = false;
		// Unsubscribing stops a later disconnect from restarting matchmaking once the game scene
		// is loading.
		GameClient.Instance.OnDisconnected -= Client_OnDisconnected;
		StartCoroutine(LoadToGame());
	}

	IEnumerator LoadToGame()
	{
		LoadingScreen.SetAnim(true);
		yield return new WaitForSeconds(1f);
		GameData.FirstRun = false;
		SceneManager.LoadScene("Game");
	}

	// Update is called once per frame
	void Update()
	{
		// Escape opens the exit prompt only after the main panel has been visible for over half a
		// second. The timer resets whenever the panel is hidden.
		if (MainMenuPanel.Show)
		{
			_openTime += Time.smoothDeltaTime;
		}
		else
		{
			_openTime = 0f;
		}

		if (_openTime > 0.5f && Input.GetKeyDown(KeyCode.Escape))
		{
			MessageBox.ShowYesNo(Localization.Instance["exit"], Application.Quit, null);
		}
	}
}
