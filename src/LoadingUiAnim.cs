/*
 * Animates a loading overlay from the Show flag. Two panels slide in from above and below, a
 * loading panel slides in from the right, and the text fades in, while the global audio volume
 * fades the opposite way. SetAnim sets the flag and applies one step at once. Update moves
 * AnimationTime from 0 to 1 at AnimationSpeed per second and restarts it whenever Show flips.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingUiAnim : MonoBehaviour, IUIAnim
{
    public RectTransform UpPanel;
    public RectTransform DownPanel;
    public RectTransform LoadingPanel;
    public Text LoadingText;
    public float AnimationSpeed = 1f;
    public bool Show = true;
    private readonly Vector2 UpPanelShow = new Vector2(0, -50);
    private readonly Vector2 UpPanelHide = new Vector2(0, 540);
    private readonly Vector2 DownPanelShow = new Vector2(0, 50);
    private readonly Vector2 DownPanelHide = new Vector2(0, -540);
    private readonly Vector2 LoadingPanelShow = Vector2.zero;
    private readonly Vector2 LoadingPanelHide = new Vector2(2560, 0);
    private readonly Color TextColorShow = new Color(1, 1, 1, 1);
    private readonly Color TextColorHide = new Color(1, 1, 1, 0);

    /// <summary>
    /// Starts at 1 so that the first Update already sits at the finished state for the initial Show
    /// value.
    /// </summary>
    private float AnimationTime = 1f;
    private bool LastShow = true;

    private void Start()
    {
        LastShow = Show;
        if (Show)
        {
            UpPanel.anchoredPosition = UpPanelShow;
            DownPanel.anchoredPosition = DownPanelShow;
            LoadingPanel.anchoredPosition = LoadingPanelShow;
            LoadingText.color = TextColorShow;
        }
        else
        {
            UpPanel.anchoredPosition = UpPanelShow;
            DownPanel.anchoredPosition = DownPanelShow;
            LoadingPanel.anchoredPosition = LoadingPanelShow;
            LoadingText.color = TextColorHide;
        }
    }

    private void Update()
    {
        if (Show != LastShow)
        {
            AnimationTime = 0f;
        }

        LastShow = Show;
        AnimationTime = Mathf.Clamp01(AnimationTime + AnimationSpeed * Time.smoothDeltaTime);
        // mod is progress toward the shown state, whichever direction is running.
        var mod = Show ? AnimationTime : 1 - AnimationTime;

        // This is the global listener volume, so all sound is muted while the overlay is fully
        // shown.
        AudioListener.volume = 1f - mod;
        // The stages overlap. The panels finish at mod 0.67, the loading panel runs from 0.2 to
        // 1.0, and the text runs from 0.7 to about 1.0. At mod 0.5 the panels are at 0.75, the
        // loading panel is at 0.375 and the text is still hidden.
        UpPanel.anchoredPosition = Vector2.Lerp(UpPanelHide, UpPanelShow, Mathf.Clamp01(mod * 1.5f));
        DownPanel.anchoredPosition = Vector2.Lerp(DownPanelHide, DownPanelShow, Mathf.Clamp01(mod * 1.5f));
        LoadingPanel.anchoredPosition =
            Vector2.Lerp(LoadingPanelHide, LoadingPanelShow, Mathf.Clamp01((mod - 0.2f) * 1.25f));
        LoadingText.color = Color.Lerp(TextColorHide, TextColorShow, Mathf.Clamp01((mod - 0.7f) * 3.33f));
    }

    public void SetAnim(bool show)
    {
        Show = show;
        Update();
    }
}
