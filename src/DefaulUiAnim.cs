/*
 * Slides the panel between HidePosition and ShowPosition. SetAnim restarts the timer only when
 * Show flips, and Update raises AnimationTime by AnimationSpeed times smoothDeltaTime, clamped to
 * 1, and lerps by it, so at speed 3 a slide takes about a third of a second.
 */
using UnityEngine;

public class DefaulUiAnim : MonoBehaviour, IUIAnim
{
    public Vector2 ShowPosition = Vector2.zero;
    public Vector2 HidePosition = new Vector2(0, -1080);
    public float AnimationSpeed = 3f;
    public bool Show = false;

    private RectTransform Panel;
    private float AnimationTime = 1f;

    private void Awake()
    {
        Panel = transform as RectTransform;
        Panel.anchoredPosition = Show ? ShowPosition : HidePosition;
    }

    private void Update()
    {
        AnimationTime = Mathf.Clamp01(AnimationTime + AnimationSpeed * Time.smoothDeltaTime);
        var mod = Show ? AnimationTime : 1 - AnimationTime;
        Panel.anchoredPosition = Vector2.Lerp(HidePosition, ShowPosition, mod);
    }

    public void SetAnim(bool show)
    {
        if (show != Show)
        {
            AnimationTime = 0f;
        }

        Show = show;
    }
}
