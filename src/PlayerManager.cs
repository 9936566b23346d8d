/*
 * Keeps one floating name object for each other player seen in server frames. Each object is
 * created on first sight and never removed. It is shown only while that player appears in the
 * current frame's camera list.
 */
using Packets;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerManager : MonoBehaviour
{
    public GameObject NamePrefab;

    Dictionary<long, PlayerName> Names = new Dictionary<long, PlayerName>();

    // Start is called before the first frame update
    void Start()
    {
        GameClient.Instance.OnFrame += Instance_OnFrame;
    }

    private void Instance_OnFrame(ServerFrame obj)
    {
        // Visibility is set before the update loop, so a name created below in this frame is not
        // checked until the next frame.
        foreach(var cam in Names.Values)
        {
            var playerAlive = obj.PlayerCameras.Where(c => c.UserId == cam.UserId).Any();
            cam.gameObject.SetActive(playerAlive);
        }

        foreach(var info in obj.PlayerCameras)
        {
            UpdateName(info);
        }
    }

    void UpdateName(PlayerCameraInfo info)
    {
        // The local player gets no name.
        if (info.UserId == GameData.UserId) return;

        if (!Names.ContainsKey(info.UserId))
        {
            var ncam = Instantiate(NamePrefab, transform);
            Names.Add(info.UserId, ncam.GetComponent<PlayerName>());
        }

        Names[info.UserId].UpdateName(info);
    }
}
