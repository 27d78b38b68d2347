/*
 * Squashes an object on demand and springs its height back. Trigger flattens and widens it
 * relative to the scale it first had, then enables the component. Update runs a damped spring on y
 * for DurationInFrames frames, keeping x at the inverse of y, and then restores the rest scale and
 * disables itself. Every scale change also moves the object so the point at LocalBottom stays in
 * place.
 */
using UnityEngine;

// ========================================================================== //

public class SquishOnLandBehaviour : MonoBehaviour
{
    #pragma warning disable 649
    public float AmplitudeInPercent = 0f;
    public float Damping = 0f;
    public int DurationInFrames = 0;
    public float Strength = 0f;
    public Vector3 LocalBottom;
    #pragma warning restore 649

    private Transform m_Transform;

// -------------------------------------------------------------------------- //

    public Transform Transform
    {
        get
        {
            // The transform is looked up on first use and cached afterwards.
            m_Transform = m_Transform ?? GetComponent<Transform>();
            return m_Transform;
        }
    }

    public Vector3 InitialScale { get; private set; }

    public void ResetInitialScale()
    {
        // The next Trigger or Update then records the current local scale as the new rest scale.
        IsInitialized = false;
    }

// -------------------------------------------------------------------------- //

    public void Trigger()
    {
        if (!IsInitialized)
        {
            Init();
        }

        // With AmplitudeInPercent 30, scale is 0.7: height becomes 0.7 of the rest height and
        // width about 1.43 of the rest width.
        float scale = 1f - (AmplitudeInPercent / 100f);
        Vector3 localScale = InitialScale;
        localScale.x *= (1f / scale);
        localScale.y *= scale;
        ApplyLocalScale(localScale);

        FrameCount = 0;
        enabled = true;
    }

// -------------------------------------------------------------------------- //

    private bool IsInitialized { get; set; }

    private Vector3 ScaleVelocity { get; set; }

    private int FrameCount { get; set; }

// -------------------------------------------------------------------------- //

    private void Update()
    {
        Init();

        Vector3 scaleVelocity = ScaleVelocity;
        // Damping is clamped to 0–1, so with 0.15 the velocity keeps 85% each frame. Strength then
        // pulls height back toward the rest height.
        scaleVelocity *= Mathf.Clamp(1f - Damping, 0f, 1f);
        scaleVelocity.y += Strength * (InitialScale.y - Transform.localScale.y);

        Vector3 localScale = Transform.localScale;
        localScale.y += scaleVelocity.y;
        // Width is set to 1/height outright, not scaled from InitialScale.x; a height of 0.7 gives
        // a width of about 1.43.
        localScale.x = 1f / localScale.y;

        ScaleVelocity = scaleVelocity;
        ApplyLocalScale(localScale);

        // FrameCount is pre-incremented from 0, so a DurationInFrames of zero or less never
        // matches and the spring keeps running.
        if (++FrameCount == DurationInFrames)
        {
            Transform.localScale = InitialScale;
            FrameCount = 0;
            enabled = false;
        }
    }

    private void Reset()
    {
        // Unity calls Reset when the component is added or reset in the editor; these become the
        // inspector defaults.
        AmplitudeInPercent = 30f;
        Damping = 0.15f;
        DurationInFrames = 30;
        Strength = 0.15f;
    }

// -------------------------------------------------------------------------- //

    private void Init()
    {
        if (!IsInitialized)
        {
            InitialScale = Transform.localScale;
            IsInitialized = true;
        }
    }

    private void ApplyLocalScale(Vector3 localScale)
    {
        Vector3 localScaleDiff = localScale - Transform.localScale;
        Transform.localScale = localScale;

        if (Mathf.Abs(localScaleDiff.y) > 0f)
        {
            // The object moves along world up so the LocalBottom point stays put. For example,
            // with LocalBottom.y -0.5 and a height drop of 0.3, it moves down 0.15, leaving the
            // bottom where it was.
            Transform.position -= LocalBottom.y * localScaleDiff.y * Vector3.up;
        }
    }
}
