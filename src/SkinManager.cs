/*
 * A skin shop panel that keeps the player's gold, skin list and free-gold cooldown in step with
 * the master server. It sends get, buy, select and watch-ad commands, and every reply goes through
 * UpdateSkin, which replaces the local state and redraws the viewed skin. A coroutine refreshes
 * the free-gold label once per second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkinManager : MonoBehaviour
{
	public Unit[] Units;
	public Text UserGoldText;
	public Text ShopGoldText;
	public Text FreeGoldText;
	public Text PriceText;
	public Text SkinNameText;
	public Text BuyEquipText;
	public Button BuyEquipButton;

	private IUIAnim _uiAnim;
	private int _ownedGold;
	private int _freeGold;

	private List<MasterReqResp.SkinInfo> _skins = new List<MasterReqResp.SkinInfo>();
	private MasterClient _masterClient = new MasterClient();
	/// <summary>
	/// Marks the end of the ad cooldown. It starts at the current time, so the offer counts as
	/// available until a server reply sets a later time.
	/// </summary>
	private DateTime _watchAdTime = DateTime.Now;

	/// <summary>
	/// A value of -1 means Show has not picked a skin yet, so UpdateSkin skips the redraw.
	/// </summary>
	private int _currentSkin = -1;
	private byte _lastMesh = 255;
	private byte _lastSkin = 255;

	// Use this for initialization
	void Start()
	{
		foreach (var unit in Units)
		{
			unit.gameObject.SetActive(false);
		}

		_uiAnim = GetComponent<IUIAnim>();
		// Shows a random model with mesh 0 as a preview before any server data arrives.
		ShowSkin(new MasterReqResp.SkinInfo
		{
			UnitModel = (byte) UnityEngine.Random.Range(0, Units.Length),
			SkinMesh = 0
		});

		if (GameData.UserId > 0)
		{
			StartCoroutine(_masterClient.SkinInfo(GameData.UserId, 0, MasterReqResp.ReqSkinCommand.Get, UpdateSkin));
		}

		StartCoroutine(UpdateADText());
	}

	IEnumerator UpdateADText()
	{
		while (true)
		{
			// The label is empty when no rewarded ad is ready, shows the gold offer once the
			// cooldown has passed, and otherwise counts down. Example: 125 seconds left shows
			// 02:05; any hours are not displayed.
			if (!UnityEngine.Advertisements.Advertisement.IsReady("rewardedVideo"))
			{
				FreeGoldText.text = string.Empty;
			}
			else if (DateTime.Now > _watchAdTime)
			{
				FreeGoldText.text = string.Format(Localization.Instance["free_gold"], _freeGold);
			}
			else
			{
				var diff = _watchAdTime - DateTime.Now;
				FreeGoldText.text = string.Format(Localization.Instance["wait_gold"], string.Format("{0}:{1}", diff.Minutes.ToString("d2"), diff.Seconds.ToString("d2")));
			}

			yield return new WaitForSeconds(1f);
		}
	}

	public void GetFreeGold()
	{
		if (DateTime.Now < _watchAdTime)
		{
			return;
		}

		if (!UnityEngine.Advertisements.Advertisement.IsReady("rewardedVideo"))
		{
			return;
		}

		var so = new UnityEngine.Advertisements.ShowOptions
		{
			resultCallback = result =>
			{
				if (result == UnityEngine.Advertisements.ShowResult.Finished)
				{
					// Only a finished ad requests the reward, and the reply updates gold and the
					// cooldown.
					StartCoroutine(_masterClient.SkinInfo(GameData.UserId, 0, MasterReqResp.ReqSkinCommand.WatchAd, UpdateSkin));
				}
			}
		};

		UnityEngine.Advertisements.Advertisement.Show("rewardedVideo", so);
		FBAnalytics.Instance?.ShowAd();
	}

	void UpdateSkin(MasterReqResp.RespSkinInfo skinInfo)
	{
		_ownedGold = skinInfo.Money;
		UserGoldText.text = ShopGoldText.text = string.Format("G{0}", skinInfo.Money);
		_skins = skinInfo.Skins;
		// WaitAdTime is counted in seconds from now.
		_watchAdTime = DateTime.Now.AddSeconds(skinInfo.WaitAdTime);
		_freeGold = skinInfo.AdMoney;

		if (_currentSkin >= 0)
		{
			ShowSkin(_skins[_currentSkin]);
		}
	}

	public void Show()
	{
		if (_skins.Count <= 0)
		{
			return;
		}
		_currentSkin = 0;
		ShowSkin(_skins[_currentSkin]);
		_uiAnim.SetAnim(true);
	}

	public void BuyOrEquip()
	{
		// Owned skins are equipped and others are bought. The purchase event is logged before the
		// server answers.
		var skin = _skins[_currentSkin];
		if (skin.Owned)
		{
			StartCoroutine(_masterClient.SkinInfo(GameData.UserId, skin.SkinId, MasterReqResp.ReqSkinCommand.Select, UpdateSkin));
		}
		else
		{
			FBAnalytics.Instance?.BuySkin(skin.SkinId, skin.Price);
			StartCoroutine(_masterClient.SkinInfo(GameData.UserId, skin.SkinId, MasterReqResp.ReqSkinCommand.Buy, UpdateSkin));
		}
	}

	public void NextSkin()
	{
		_currentSkin = (_currentSkin + 1) % _skins.Count;
		ShowSkin(_skins[_currentSkin]);
	}

	public void PrevSkin()
	{
		// The C# remainder keeps its sign, so from index 0 with 3 skins this gives -1, which then
		// wraps to 2.
		_currentSkin = (_currentSkin - 1) % _skins.Count;
		if (_currentSkin < 0)
		{
			_currentSkin = _skins.Count - 1;
		}
		ShowSkin(_skins[_currentSkin]);
	}

	private void ShowSkin(MasterReqResp.SkinInfo skin)
	{
		for (int i = 0; i < Units.Length; i++)
		{
			Units[i].gameObject.SetActive(i == skin.UnitModel);
		}

		PriceText.text = skin.Owned ? Localization.Instance["owned"] : string.Format(Localization.Instance["price"], skin.Price);
		SkinNameText.text = Localization.Instance[skin.Name];
		BuyEquipText.text = skin.Owned ? (skin.Selected ? Localization.Instance["equipped"] : Localization.Instance["equip"]) : Localization.Instance["buy"];
		// Disabled for the equipped skin, or for an unowned skin that costs more than the gold
		// held. Example: price 500 with 300 gold.
		BuyEquipButton.interactable = !(skin.Selected && skin.Owned);
		if (!skin.Owned && skin.Price > _ownedGold)
		{
			BuyEquipButton.interactable = false;
		}

		// Comparing against the last shown model and mesh stops a redraw after a server reply from
		// replaying the animation.
		if (_lastMesh != skin.UnitModel || _lastSkin != skin.SkinMesh)
		{
			StartCoroutine(ShowAnimation(skin));
		}
		_lastMesh = skin.UnitModel;
		_lastSkin = skin.SkinMesh;
	}

	IEnumerator ShowAnimation(MasterReqResp.SkinInfo skin)
	{
		// Sends a not-alive state first, then an alive state one second later, both carrying the
		// chosen skin mesh.
		var sunit = Units[skin.UnitModel % Units.Length];
		sunit.SetInfo(new Packets.UnitInfo
		{
			Alive = false,
			Upgrade = true,
			UnitSkin = skin.SkinMesh,
			VisualEffect = Game.VisualEffect.None
		});
		yield return new WaitForSeconds(1f);
		sunit.SetInfo(new Packets.UnitInfo
		{
			Alive = true,
			Upgrade = true,
			UnitSkin = skin.SkinMesh,
			VisualEffect = Game.VisualEffect.None
		});
	}
}
