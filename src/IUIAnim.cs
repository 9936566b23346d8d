/// <summary>
/// Shows or hides a panel without callers knowing how it animates.
/// </summary>
public interface IUIAnim
{
    void SetAnim(bool show);
}
