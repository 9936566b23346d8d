/*
 * While ShowZone is set, eases the audio toward ZoneVolume scaled by the sound setting and pulses
 * every image in ZoneColor. Otherwise it fades both to zero and disables each image once its alpha
 * falls below 0.01.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZoneAnimation : MonoBehaviour {
	public RawImage[] images;
	public bool ShowZone;
	public Color ZoneColor;
	AudioSource AudioSource;
	public float Speed = 1f;
	public float ZoneVolume = 0.3f;

	// Use this for initialization
	void Start () {
		AudioSource = GetComponent<AudioSource>();
	}
	
	// Update is called once per frame
	void Update () {
		if (ShowZone)
		{
			AudioSource.volume = Mathf.Lerp(AudioSource.volume, ZoneVolume * GameData.SoundVolume, Time.smoothDeltaTime * 6f);
			for (var i = 0; i < images.Length; i++)
			{
				images[i].enabled = true;
				// The target alpha (sin(time*Speed)+1)/2 stays between 0 and 1. With a Speed of 1,
				// one pulse takes about 6.3 seconds.
				images[i].color = new Color(ZoneColor.r, ZoneColor.g, ZoneColor.b, Mathf.Lerp(images[i].color.a, (Mathf.Sin(Time.time*Speed) + 1)/2f, Time.smoothDeltaTime * 6));
			}
		}
		else
		{
			AudioSource.volume = Mathf.Lerp(AudioSource.volume, 0, Time.smoothDeltaTime * 6f);
			for (var i = 0; i < images.Length; i++)
			{
				images[i].color = new Color(ZoneColor.r, ZoneColor.g, ZoneColor.b, Mathf.Lerp(images[i].color.a, 0, Time.smoothDeltaTime * 6));
				if (images[i].color.a < 0.01f)
				{
					images[i].enabled = false;
				}
			}
		}
	}
}
