/*
 * Eases this object toward the local player's camera position from each server frame, keeping it
 * on the terrain surface, and redraws a ground-hugging circle of the map's rise radius around it
 * every frame. The frame handler only stores targets, and Update does the easing and drawing, so
 * network rate and render rate stay independent.
 */
using Packets;
using System.Linq;
using UnityEngine;

public class CameraManager : MonoBehaviour
{
    const int LineResoluson = 180;

    public Transform MyCamera;
    public Terrain Terrain;
    public LayerMask TashLayer;
    public float Speed = 4f;

    public LineRenderer RiseLine;

    private Vector3 TargetPosition = Vector3.zero;
    private float _riseRadius = 1f;

    // Start is called before the first frame update
    void Start()
    {
        GameClient.Instance.OnFrame += Instance_OnFrame;

        TargetPosition = Vector3.zero;
        // Until the first frame arrives, the target is the world origin lifted to the terrain
        // height there.
        TargetPosition.y = Terrain.SampleHeight(TargetPosition);
        MyCamera.LookAt(transform.position);

        RiseLine.positionCount = LineResoluson;
    }

    private void Instance_OnFrame(ServerFrame obj)
    {
        
        var me = obj.PlayerCameras.Where(c => c.UserId == GameData.UserId).FirstOrDefault();
        TargetPosition = new Vector3(me.PosX, 0f, me.PosY);
        TargetPosition.y = Terrain.SampleHeight(TargetPosition);

        // Falls back to a radius of 1 when no map has been received.
        _riseRadius = GameClient.Instance.Map?.RiseRadius ?? 1f;
    }

    private void DrawRiseLine(float riseRadius)
    {
        // This is the angle step between vertices. With 180 vertices each step is 2π/180, or 2
        // degrees, so the last vertex sits one step before the first.
        float angle = Mathf.PI * 2 / LineResoluson;
        Vector3[] pos = new Vector3[LineResoluson];
        Vector3 Center = transform.position;

        for (int i = 0; i < LineResoluson; i++)
        {
            pos[i] = new Vector3(Mathf.Sin(i * angle), 0f, Mathf.Cos(i * angle)) * riseRadius + Center;
            // Each vertex sits 0.5 above the sampled terrain height so the line follows the ground
            // without sinking into it.
            pos[i].y = Terrain.SampleHeight(pos[i]) + 0.5f;

        }

        RiseLine.SetPositions(pos);
    }

    // Update is called once per frame
    void Update()
    {   
        // Each frame covers smoothDeltaTime*Speed of the remaining distance, e.g. 0.016*4 ≈ 6%.
        // The object approaches the target without overshooting while that product stays below 1.
        transform.position = Vector3.Lerp(transform.position, TargetPosition, Time.smoothDeltaTime * Speed);

        DrawRiseLine(_riseRadius);
    }
}
