/*
 * Starts the assigned audio source at startup only if the saved "prefs_music" flag is true.
 */
using UnityEngine;

public class MenuMusicController : MonoBehaviour
{
    public AudioSource audioSource;

    // Use this for initialization
    void Start()
    {
        if (PrefsHelper.GetBool("prefs_music", false))
        {
            audioSource.Play();
        }
    }
}
