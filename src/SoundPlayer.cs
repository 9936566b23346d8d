/*
 * Plays game sound effects. The walk clip runs on this object's AudioSource and restarts whenever
 * it stops while walking. Rune, attack, rise and death sounds are random picks from clip arrays,
 * scaled by the global sound volume.
 */
using UnityEngine;

public class SoundPlayer : MonoBehaviour
{
    public AudioClip[] Runes;
    public AudioClip[] Attack;
    public AudioClip[] Rise;
    public AudioClip[] Die;
    public AudioClip Walk;
    public float WalkVolume;

    private AudioSource AudioSource;

    private void Awake()
    {
        AudioSource = GetComponent<AudioSource>();
    }

    public void PlayWalk(bool walk)
    {
        if (walk)
        {
            // Volume is refreshed on every walking call, so a changed setting applies mid-walk.
            AudioSource.volume = GameData.SoundVolume * WalkVolume;
            // Starting only when idle keeps repeated calls from restarting the clip.
            if (!AudioSource.isPlaying)
            {
                AudioSource.clip = Walk;
                AudioSource.Play();
            }
        }
        else
        {
            if (AudioSource.isPlaying)
                AudioSource.Stop();
        }
    }

    /// <summary>
    /// The int overload of Random.Range excludes the upper bound, so indices run from 0 to
    /// Length-1.
    /// </summary>
    public void PlayRune() => AudioSource.PlayOneShot(Runes[Random.Range(0, Runes.Length)], GameData.SoundVolume);
    /// <summary>
    /// PlayClipAtPoint is static and plays through a temporary source at the world point, not
    /// through this object's AudioSource or its walk volume.
    /// </summary>
    public void PlayRune(Vector3 point) => AudioSource.PlayClipAtPoint(Runes[Random.Range(0, Runes.Length)], point, GameData.SoundVolume);

    public void PlayAttack() => AudioSource.PlayOneShot(Attack[Random.Range(0, Attack.Length)], GameData.SoundVolume);

    public void PlayRise() => AudioSource.PlayOneShot(Rise[Random.Range(0, Rise.Length)], GameData.SoundVolume);
    public void PlayRise(Vector3 point) => AudioSource.PlayClipAtPoint(Rise[Random.Range(0, Rise.Length)], point, GameData.SoundVolume);

    public void PlayDie() => AudioSource.PlayOneShot(Die[Random.Range(0, Die.Length)], GameData.SoundVolume);
}
