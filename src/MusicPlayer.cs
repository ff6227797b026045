/*
 * Keeps one looping music player alive across scene loads, and any later copy destroys its own
 * object. Playback starts only if the stored music preference is on.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class MusicPlayer : MonoBehaviour
{
    public static MusicPlayer Instance; // singleton
    public AudioClip music;

    [HideInInspector]
    public AudioSource audioSource;

    [HideInInspector]
    public bool isPaused;

    private bool musicEnabled = true;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject); // music player is persistent between scenes
        }
    }

    void Start()
    {
        // The default is false, so music stays off until the preference is set; while it is off,
        // audioSource is never fetched, and Resume and Pause return before touching it.
        musicEnabled = PrefsHelper.GetBool("prefs_music", false);

        if (musicEnabled==false)
            return;

        audioSource = GetComponent<AudioSource>();
        audioSource.clip = music;
        audioSource.loop = true;
        Resume ();
    }

    public void Resume()
    {
        if (musicEnabled==false)
            return;
        
        // play music only if it is not playing yet
        if(!audioSource.isPlaying)
        {
            audioSource.Play();
        }

        isPaused = false;
    }

    public void Pause()
    {
        // do NOT pause music player object!

        if (musicEnabled==false)
            return;
        
        audioSource.Pause();
        isPaused = true;
    }

    public static void Destroy()
    {
        Instance.Pause();
        // Pauses, then destroys the Instance component, not its game object.
        Destroy(Instance);
    }
}
