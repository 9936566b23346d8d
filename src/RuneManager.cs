/*
 * Shows the map's runes as ground-placed meshes, matching each server rune to a scene object by
 * position and type and creating one for any unmatched rune. Each frame stamps matched runes with
 * a counter. Visible runes missing from that frame are hidden, with a pickup sound if near the
 * local camera, and stamped runes are shown. Rune objects are only toggled, never destroyed. A
 * change in the local player's active effect shows a localized help message.
 */
using Game;
using Packets;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Rune : MonoBehaviour
{
    public GameObject HasteMesh;
    public GameObject DamageMesh;
    public GameObject StealthMesh;
    private VisualEffect RType;

    public int Frame = -1;
    public Vector2 Pos2D { get; private set; } = Vector2.zero;

    /// <summary>
    /// Matches within about 0.32 units in the ground plane (squared distance 0.1) and only when the
    /// effect types are equal.
    /// </summary>
    public bool IsRune(RuneInfo info)
    {
        var diff = (new Vector2(info.PosX, info.PosY) - new Vector2(transform.position.x, transform.position.z)).sqrMagnitude;
        if (diff > 0.1f) return false;
        return RType == info.Rune;
    }

    public void SetRune(RuneInfo info, LayerMask mask)
    {
        RType = info.Rune;
        DamageMesh.SetActive(false);
        HasteMesh.SetActive(false);
        StealthMesh.SetActive(false);

        // Any other effect value leaves all three meshes hidden.
        switch (info.Rune)
        {
            case VisualEffect.Damage: DamageMesh.SetActive(true);break;
            case VisualEffect.Haste: HasteMesh.SetActive(true);break;
            case VisualEffect.Stealth: StealthMesh.SetActive(true);break;
        }

        Pos2D = new Vector2(info.PosX, info.PosY);

        // Casts down from height 40. On a miss, the position is left unchanged.
        var start = new Vector3(info.PosX, 40, info.PosY);
        if (Physics.Raycast(start, Vector3.down, out RaycastHit hit, 40f))
        {
            transform.position = hit.point;
        }
    }

}

public class RuneManager : MonoBehaviour
{
    public GameObject RunePrefab;
    public float MaxRadius = 10f;
    public LayerMask MapMask;
    public InGameHelp InGameHelp;

    List<Rune> Runes = new List<Rune>();
    private SoundPlayer SoundPlayer;

    private VisualEffect LastRune = VisualEffect.None;
    private int _frame = 0;

    // Start is called before the first frame update
    void Start()
    {
        SoundPlayer = GetComponent<SoundPlayer>();
        GameClient.Instance.OnFrame += Instance_OnFrame;
        // Requires the map to have been received. Map runes start hidden until a frame lists them.
        foreach (var r in GameClient.Instance.Map.Runes) AddRune(r);
    }

    Rune AddRune(RuneInfo info)
    {
        var rune = Instantiate(RunePrefab, transform).GetComponent<Rune>();
        rune.SetRune(info, MapMask);
        rune.gameObject.SetActive(false);
        Runes.Add(rune);
        return rune;
    }

    private void Instance_OnFrame(ServerFrame obj)
    {
        // Squared radius, compared with squared distances below so no square root is needed.
        var radius = MaxRadius * MaxRadius;
        // With no local camera in the frame, the position defaults to the origin.
        var camPos = obj.PlayerCameras
            .Where(c => c.UserId == GameData.UserId)
            .Select(c => new Vector2(c.PosX, c.PosY))
            .FirstOrDefault();

        _frame++;
        foreach(var info in obj.Runes)
        {
            // Linear scan for each server rune. An unmatched rune gets a new object, so the list
            // grows by one each time.
            var rune = Runes.Where(r => r.IsRune(info)).FirstOrDefault();
            if (rune == null) rune = AddRune(info);
            rune.Frame = _frame;
        }

        foreach(var r in Runes)
        {
            // A rune that was visible but is absent this frame gets hidden. Sound plays only when
            // near: with MaxRadius 10 the limit is 100, so a rune 8 away (64) plays.
            if (r.Frame != _frame && r.gameObject.activeSelf)
            {
                var diff = (camPos - r.Pos2D).sqrMagnitude;
                if (diff < radius) SoundPlayer.PlayRune(r.transform.position);
                r.gameObject.SetActive(false);
            }

            if (r.Frame == _frame && !r.gameObject.activeSelf)
            {
                r.gameObject.SetActive(true);
            }
        }

        // Help shows only when the effect changes to a value other than None. LastRune updates
        // every frame, so losing and regaining an effect shows the help again.
        if (obj.VisualEffect != VisualEffect.None && LastRune != obj.VisualEffect)
        switch (obj.VisualEffect)
        {
            case VisualEffect.Damage:
                InGameHelp?.ShowHelp(Localization.Instance["rune_dmg"]);
                break;
            case VisualEffect.Haste:
                InGameHelp?.ShowHelp(Localization.Instance["rune_hst"]);
                break;
            case VisualEffect.Stealth:
                InGameHelp?.ShowHelp(Localization.Instance["rune_inv"]);
                break;
        }
        LastRune = obj.VisualEffect;
    }
}
