/*
 * Animates a noisy arc line between two transforms for AttackTime seconds after PlayAttack, fading
 * its colour in and back out.
 */
using UnityEngine;

public class RangeAttackLight : MonoBehaviour
{
    public int PointCount = 30;
    public float Speed = 1f;
    public float Scale = 1f;
    public float Power = 1f;
    public float AttackTime = 1f;

    public Transform Target;
    public Transform From;
    public Color Color;
    public LineRenderer LineRenderer;

    private float _attackTime;
    private Color _hideColor;

    // Start is called before the first frame update
    void Start()
    {
        LineRenderer.positionCount = PointCount;
        LineRenderer.useWorldSpace = true;

        // Same colour with zero alpha, used as the faded end of the lerp.
        _hideColor = new Color(Color.r, Color.g, Color.b, 0f);
    }

    void PlayAttack()
    {
        _attackTime = AttackTime;
    }

    // Update is called once per frame
    void Update()
    {
        _attackTime -= Time.smoothDeltaTime;
        // The line stays hidden once the timer runs out.
        LineRenderer.enabled = _attackTime > 0f;
        if (!LineRenderer.enabled) return;

        // Sine of the remaining fraction goes 0 to 1 to 0, and the square root steepens the fade.
        // At 10% remaining, sin(0.1π) ≈ 0.31 and its root is ≈ 0.56.
        float progress = Mathf.Sqrt(Mathf.Sin(_attackTime / AttackTime * Mathf.PI));
        LineRenderer.endColor = LineRenderer.startColor = Color.Lerp(_hideColor, Color, progress);
        
        Vector3[] positions = new Vector3[PointCount];
        LineRenderer.GetPositions(positions);

        // Turns the From–Target direction 90° around the up axis to get a sideways offset
        // direction.
        var forward = (Quaternion.Euler(0, 90, 0) * (From.position - Target.position).normalized);
        for (int i = 0; i < PointCount; i++)
        {
            var f = (float)i / (PointCount - 1);
            // Because sine is 0 at f = 0 and f = 1, the endpoints stay on the transforms and the
            // midpoint swings most.
            var power = Mathf.Sin(f * Mathf.PI) * progress;
            var origin = Vector3.Lerp(From.position, Target.position, f);
            // Perlin noise in 0..1 is recentred to -1..1 for sideways sway. The upward offset
            // stays in 0..1, so the arc only rises.
            origin += forward * (Mathf.PerlinNoise(f * Scale, Time.time * Speed) - 0.5f) * 2 * Power * power;
            origin += Vector3.up * Mathf.PerlinNoise(Time.time * Speed, f * Scale) * Power * power;
            positions[i] = origin;
        }

        LineRenderer.SetPositions(positions);
    }
}
