/*
 * Shows one page of the leaderboard from MasterClient, with Page as the zero-based index and Count
 * as the page size. ShowResult joins names, places and win counts into newline-separated columns
 * across three Text fields, coloring the current user teal. Next, Prev and RequsetMe change Page
 * and request again.
 */
using System;
using System.Linq;
using MasterReqResp;
using UnityEngine;
using UnityEngine.UI;

public class Leaderboard : MonoBehaviour
{
    public int Count = 8;
    public GameObject LoadingCircle;
    public Text NamesText;
    public Text PlacesText;
    public Text WinCountText;

    private int Page;
    private MasterClient MasterClient;
    private IUIAnim anim;

    private void Start()
    {
        anim = GetComponent<IUIAnim>();
        MasterClient = new MasterClient();
        Requset();
    }

    private void Requset()
    {
        // Unity cannot start a coroutine on an inactive object, so the object is activated before
        // the request.
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        LoadingCircle.SetActive(true);
        NamesText.text = WinCountText.text = PlacesText.text = string.Empty;
        StartCoroutine(MasterClient.GetLeaderboard(Page, Count, (b) => { ShowResult(b); }));
    }

    private void ShowResult(RespLeaderboard board)
    {
        LoadingCircle.SetActive(false);
        try
        {
            foreach (var s in board.Scores)
            {
                if (s.UserId == GameData.UserId)
                {
                    s.Name = $"<color=teal>{s.Name}</color>";
                }
            }

            // Aggregate without a seed throws on an empty sequence, so a page past the end lands
            // in the catch below.
            NamesText.text = board.Scores.Select((s) => s.Name).Aggregate((c, n) => $"{c}\n{n}");
            PlacesText.text = board.Scores.Select((s) => s.Place.ToString()).Aggregate((c, n) => $"{c}\n{n}");
            WinCountText.text = board.Scores.Select((s) => s.WinCount.ToString()).Aggregate((c, n) => $"{c}\n{n}");
        }
        catch (Exception)
        {
            // Any failure reloads the first page, but a failure on page 0 itself just returns,
            // which stops the reload from repeating.
            if (Page == 0)
                return;
            Page = 0;
            Requset();
        }
    }

    public void Show()
    {
        Requset();
        anim.SetAnim(true);
    }

    public void Hide()
    {
        // Resetting the page here makes the next Show start from the first page.
        Page = 0;
        anim.SetAnim(false);
    }

    public void Next()
    {
        Page++;
        Requset();
    }

    public void Prev()
    {
        Page--;
        if (Page < 0)
        {
            Page = 0;
        }

        Requset();
    }

    public void RequsetMe()
    {
        LoadingCircle.SetActive(true);
        NamesText.text = WinCountText.text = PlacesText.text = string.Empty;
        StartCoroutine(MasterClient.GetUserStatus(GameData.UserId, (u) =>
        {
            // For Rating 17 and Count 8, CeilToInt(2.125) is 3, so Page becomes 2, the third
            // zero-based page.
            Page = (Mathf.CeilToInt(u.Rating / (float) Count) - 1);
            StartCoroutine(MasterClient.GetLeaderboard(Page, Count, (b) => { ShowResult(b); }));
        }));
    }
}
