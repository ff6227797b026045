/*
 * Holds four sound sources; Pause stops every one of them, while Resume plays only the engine
 * source again.
 */
using UnityEngine;

public class AudioController : MonoBehaviour
{
    public AudioSource engine;
    public AudioSource skid;
    public AudioSource crash;
    public AudioSource crashEnemy;

    public void Pause()
    {
        engine.Stop();
        skid.Stop();
        crash.Stop();
        crashEnemy.Stop();
    }

    public void Resume()
    {
        engine.Play();
    }
}
