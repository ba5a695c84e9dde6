// Stand-in for the RealisticEngineSound_mobile engine-sound asset (outside code, not rebuilt): it holds
// the values the game sets; no sound is made.
using UnityEngine;

public class RealisticEngineSound_mobile : MonoBehaviour
{
    public float engineCurrentRPM;
    public float maxRPMLimit = 7000;
    public float masterVolume = 1;
    public float spatialBlend;
    public AudioClip IgnitionClip;
}
