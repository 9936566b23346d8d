/*
 * Floats a coloured player name above the ground at the position from each frame update. It eases
 * toward that position and snaps there when far away.
 */
using Packets;
using UnityEngine;

public class PlayerName : MonoBehaviour
{
    public long UserId;
    public float LerpSpeed = 2f;
    public float Height = 4f;

    private Vector3 TargetPosition;
    private TextMesh TextMesh;

    // Update is called once per frame
    void Update()
    {
        transform.position = Vector3.Lerp(transform.position,
            TargetPosition,
            Time.smoothDeltaTime * LerpSpeed);
    }

    public void UpdateName(PlayerCameraInfo info)
    {
        if (TextMesh == null)
            TextMesh = GetComponent<TextMesh>();

        UserId = info.UserId;
        TextMesh.text = GameClient.Instance?.GetPlayerName(info.UserId) ?? "UNKNOWN";
        // Positive ids map to one of 32 hues by id mod 32; e.g. id 40 gives 8/32 = 0.25. Other ids
        // are gray.
        if (info.UserId > 0)
            TextMesh.color = Color.HSVToRGB(Mathf.Abs(info.UserId % 32) / 32f, 0.8f, 0.8f);
        else
            TextMesh.color = Color.gray;

        // A ray from height 40 cast 40 units down finds the ground. On a miss, the previous target
        // stays.
        var start = new Vector3(info.PosX, 40, info.PosY);
        if (Physics.Raycast(start, Vector3.down, out RaycastHit hit, 40f))
        {
            TargetPosition = hit.point + Vector3.up * Height;
        }

        // Gaps over 5 units skip the easing, e.g. the first placement or a teleport.
        if (Vector3.Distance(TargetPosition, transform.position) > 5)
        {
            transform.position = TargetPosition;
        }
    }
}
