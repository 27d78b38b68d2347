/*
 * Fades this object's audio volume linearly with camera height, clamped between the values set for
 * the ground and for MaxY.
 */
using UnityEngine;



public class AdjustAmbientVolumeBasedOnCameraAltitude : MonoBehaviour {
    public float MaxY;
    public float VolumeAtMaxY;

    public float GroundY;
    public float VolumeAtGroundY;

    // Start
    void Start() {
        SagoAudio.AudioManager.Instance.Volume = 1f;
    }

    //---
    void Update() {
        float camY = Camera.main.GetComponent<Transform>().position.y;

        float delta = MaxY - camY;
        float range = MaxY - GroundY;

        // For example, MaxY 10, GroundY 0 and a camera at 5 give a percent of 0.5, halfway between
        // the two volumes.
        float percent = Mathf.Clamp((delta / range), 0f, 1f);

        float volumeRange = VolumeAtGroundY - VolumeAtMaxY;
        float value = VolumeAtMaxY + percent * (volumeRange);

        GetComponent<AudioSource>().volume = value;
    }
}
