/*
 * Drives the match HUD from GameClient events. Start subscribes to frame, end and disconnect
 * events. Frames bring up the game panel and refresh the time, player, unit, cooldown and rune
 * displays, while the end event brings up the results panel filled from the server's stats. Update
 * covers the time before the match begins and the Escape quit prompt. The _gameEnd and _leaveGame
 * flags link Update, Instance_OnEnd and Instance_OnDisconnected, and the _last* fields cache shown
 * values so text is rewritten only when it changes.
 */
using System;
using System.Collections;
using System.Linq;
using Packets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameUI : MonoBehaviour
{
    public DefaulUiAnim WaitingPanel;
    public DefaulUiAnim GameUIPanel;
    public DefaulUiAnim ResultsPanel;
    public LoadingUiAnim LoadingPanel;
    public Vector2 DefaultStatusPosition = new Vector2(-20, -20);
    public Vector2 FreeStatusPosition = new Vector2(-20, -20);
    public Text WaitingTimeText;
    public Text WaitingPlayersText;
    public Text GameUITimeText;
    public Text GameUIPlayersText;
    public Text GameUIUnitsText;
    public Text GameUICooldownText;
    public Text ResultAliveTime;
    public Text ResultPlace;
    public Text ResultDamageDeal;
    public Text ResultWorldPlace;
    public Text ResultUnitKill;
    public Text ResultUnitRise;
    public Text ResultDamageReceive;
    public Text ResultGoldEarn;
    public MessageBox MessageBoxLost;
    public MessageBox MessageBoxQuit;
    public Image RadialCDImage;
    public Image RuneImage;
    public Image RuneCDImage;
    public Sprite RuneDamage;
    public Sprite RuneHaste;
    public Sprite RuneStealth;
    public RectTransform StatusTransform;

    private int _lastTime = -1;
    private int _lastPlayers = -1;
    private int _lastUnits = -1;
    private int _lastCD = -1;
    private bool _gameEnd;
    private bool _leaveGame;
    private float _maxCD = 1, _maxRuneCD = 1;
    private AudioSource _audioSource;

    private void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        GameClient.Instance.OnFrame += Instance_OnFrame;
        GameClient.Instance.OnEnd += Instance_OnEnd;
        GameClient.Instance.OnDisconnected += Instance_OnDisconnected;
        // The status block sits at DefaultStatusPosition in Royale mode and at FreeStatusPosition
        // in any other mode.
        StatusTransform.anchoredPosition = (GameClient.Instance.Map.GameMode == Game.GameMode.Royale
            ? DefaultStatusPosition
            : FreeStatusPosition);
    }

    private IEnumerator LoadMenu()
    {
        LoadingPanel.SetAnim(true);
        // The one-second wait gives the loading overlay time to slide in before the scene is
        // replaced.
        yield return new WaitForSeconds(1f);
        SceneManager.LoadScene("MainMenu");
    }

    public void GoToMenu()
    {
        StartCoroutine(LoadMenu());
    }

    private void Instance_OnDisconnected()
    {
        // After the results are shown a disconnect changes nothing, and a disconnect the player
        // asked for through the quit prompt goes straight to the menu without the lost-connection
        // box.
        if (!_gameEnd)
        {
            if (_leaveGame)
            {
                GoToMenu();
            }
            else
            {
                MessageBoxLost.ShowOk(Localization.Instance["connection_lost"], GoToMenu);
            }
        }
    }

    private void Instance_OnEnd(ServerEnd obj)
    {
        // Set first so that a disconnect following the end of the match leaves the results panel
        // on screen.
        _gameEnd = true;
        WaitingPanel.SetAnim(false);
        GameUIPanel.SetAnim(false);
        ResultsPanel.SetAnim(true);
        ResultAliveTime.text = obj.AliveTime.ToString("f1");
        ResultPlace.text = $"{Localization.Instance["place"]} {obj.Place}";
        ResultDamageDeal.text = obj.DamageDeal.ToString("f1");
        ResultDamageReceive.text = obj.DamageReceive.ToString("f1");
        ResultUnitKill.text = obj.UnitKill.ToString();
        ResultUnitRise.text = obj.UnitRise.ToString();
        if (obj.Rating > 0)
        {
            // Diff is the previous world place minus the new rating. With LastWorldPlace 50 and
            // Rating 45, diff is 5 and the text reads "45 (<color=green>+5</color>)". With Rating
            // 55, diff is -10 and the red text takes its minus sign from the number itself.
            var diff = GameData.LastWorldPlace - obj.Rating;
            if (diff == 0 || GameData.LastWorldPlace <= 0)
            {
                ResultWorldPlace.text = obj.Rating.ToString();
            }
            else
            {
                ResultWorldPlace.text = $"{obj.Rating} ({(diff > 0 ? "<color=green>+" : "<color=red>")}{diff}</color>)";
            }

            ResultGoldEarn.text = obj.MoneyEarn.ToString();
        }
        else
        {
            // A rating of zero or less shows placeholders for both world place and gold.
            ResultWorldPlace.text = "...";
            ResultGoldEarn.text = "...";
        }

        GameData.LastPlace = obj.Place;
    }

    private void Instance_OnFrame(ServerFrame obj)
    {
        WaitingPanel.SetAnim(false);
        ResultsPanel.SetAnim(false);
        GameUIPanel.SetAnim(true);
        if ((int) obj.PlayTime != _lastTime)
        {
            // Whole seconds only, so 125.7 becomes 125 and shows as "2:05".
            var time = new TimeSpan(0, 0, 0, (int) obj.PlayTime);
            GameUITimeText.text = $"{time.Minutes}:{time.Seconds.ToString("d2")}";
            _lastTime = (int) obj.PlayTime;
            // This is inside the whole-second check, so the clip restarts from the beginning once
            // per second while PlayTime is at most 6 and the state is Start.
            if (obj.PlayTime <= 6 && obj.State == FrameState.Start)
            {
                _audioSource.Stop();
                _audioSource.Play();
            }
        }

        if (obj.AlivePlayers != _lastPlayers)
        {
            // Royale shows alive players against the map maximum. Other modes, or a missing map in
            // non-Royale, show the bare count.
            if ((GameClient.Instance?.Map?.GameMode ?? Game.GameMode.Royale) == Game.GameMode.Royale)
            {
                GameUIPlayersText.text = $"{obj.AlivePlayers}/{GameClient.Instance?.Map?.MaxPlayers ?? 0}";
            }
            else
            {
                GameUIPlayersText.text = obj.AlivePlayers.ToString();
            }

            _lastPlayers = obj.AlivePlayers;
        }

        // Counts only units flagged PlayerOwned.
        var units = obj.Units.Where((u) => u.PlayerOwned).Count();
        if (units != _lastUnits)
        {
            GameUIUnitsText.text = $"{units}/{GameClient.Instance?.Map?.MaxUnits ?? 0}";
            _lastUnits = units;
        }

        UpdateRune(obj.VisualEffect, obj.VisualEffectTime);
        // _maxCD is the largest cooldown seen so far, starting at 1, so the radial fill is a
        // fraction of that peak. For example, a peak of 8 and a current value of 2 fill 0.25.
        _maxCD = Math.Max(_maxCD, obj.Cooldown);
        RadialCDImage.fillAmount = obj.Cooldown / _maxCD;
        // Counting in tenths of a second means 3.47 gives 34, so the label changes only when the
        // shown tenth changes.
        int iCD = (int) (obj.Cooldown * 10f);
        if (_lastCD != iCD)
        {
            // Below 0.1 the label is blank. Below 10 it shows one decimal, such as "3.5", and from
            // 10 up it shows whole seconds, such as "12".
            if (obj.Cooldown < 0.1f)
            {
                GameUICooldownText.text = string.Empty;
            }
            else if (obj.Cooldown < 10f)
            {
                GameUICooldownText.text = obj.Cooldown.ToString("f1");
            }
            else
            {
                GameUICooldownText.text = obj.Cooldown.ToString("f0");
            }

            _lastCD = iCD;
        }
    }

    private void UpdateRune(Game.VisualEffect effect, float time)
    {
        // A time of zero resets the peak, and any later time then raises it to the new effect's
        // starting duration.
        if (time == 0)
            _maxRuneCD = 0;

        _maxRuneCD = Mathf.Max(_maxRuneCD, time);
        RuneCDImage.enabled = RuneImage.enabled = (effect != Game.VisualEffect.None);

        // The overlay fills as the effect runs out. With a peak of 30 and 12 left, it shows 0.6.
        RuneCDImage.fillAmount = 1 - (time / _maxRuneCD);
        // For None the sprite is left as it was, since the images are hidden anyway.
        switch (effect)
        {
            case Game.VisualEffect.Damage:
                RuneImage.sprite = RuneDamage;
                break;
            case Game.VisualEffect.Haste:
                RuneImage.sprite = RuneHaste;
                break;
            case Game.VisualEffect.Stealth:
                RuneImage.sprite = RuneStealth;
                break;
        }
    }

    private void Update()
    {
        if (GameClient.Instance?.GameBegin ?? false)
        {
            if (!_gameEnd && Input.GetKeyDown(KeyCode.Escape))
            {
                MessageBoxQuit.ShowYesNo(Localization.Instance["exit"], () =>
                {
                    _leaveGame = true;
                    GameClient.Instance?.Disconnect();
                });
            }
        }
        else
        {
            // TimeToStart in seconds becomes milliseconds, so 75.4 shows as "1:15". Once it
            // reaches zero the localized "starting" text is shown instead.
            var ts = new TimeSpan(0, 0, 0, 0, (int) ((GameClient.Instance?.TimeToStart ?? 0f) * 1000f));
            WaitingTimeText.text = ts.TotalSeconds > 0
                ? $"{ts.Minutes}:{ts.Seconds.ToString("d2")}"
                : Localization.Instance["starting"];
            WaitingPlayersText.text = $"{GameClient.Instance?.PlayerCount ?? 0}/{GameClient.Instance?.Map?.MaxPlayers ?? 0}";
        }
    }
}
