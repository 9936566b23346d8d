/*
 * Switches background music by game state. Each server frame asks for the play track, and the end
 * packet picks win music for first place and lose music for any lower place.
 */
using UnityEngine;

public class GameMusic : MonoBehaviour
{
    public AudioClip PlayMusic;
    public AudioClip WinMusic;
    public AudioClip LoseMusic;

    private AudioSource AudioSource;

    // Start is called before the first frame update
    void Start()
    {
        AudioSource = GetComponent<AudioSource>();
        GameClient.Instance.OnFrame += Instance_OnFrame;
        GameClient.Instance.OnEnd += Instance_OnEnd;
    }

    void PlayIfNot(AudioClip clip)
    {
        // Only a different clip stops and swaps the source. Asking for the current clip just
        // resumes it if it has stopped, so calling this on every frame never restarts the track.
        if (AudioSource.clip != clip)
        {
            AudioSource.Stop();
            AudioSource.clip = clip;
        }

        if (!AudioSource.isPlaying)
            AudioSource.Play();
    }

    private void Instance_OnEnd(Packets.ServerEnd obj)
    {
        if (obj.Place > 1)
            PlayIfNot(LoseMusic);
        else
            PlayIfNot(WinMusic);
    }

    private void Instance_OnFrame(Packets.ServerFrame obj)
    {
        PlayIfNot(PlayMusic);
    }
}
