/*
 * Pushes the current shadow or volume settings from GameData onto this object's Light or
 * AudioSource. This happens once at start, and again each time a GameSettings object in the scene
 * raises its change event.
 */
using UnityEngine;

public class ApplySettings : MonoBehaviour
{
	public ApplySettingsType SettingsType;
	public bool HalfVolume;

	// Use this for initialization
	void Start()
	{
		var sm = FindObjectOfType<GameSettings>();
		if (sm != null)
			sm.OnSettingsChanged += Settings_OnSettingsChanged;

		// Applies the current values right away, even when no GameSettings object exists.
		Settings_OnSettingsChanged();
	}

	private void Settings_OnSettingsChanged()
	{
		var light = GetComponent<Light>();
		var audio = GetComponent<AudioSource>();

		switch (SettingsType)
		{
			case ApplySettingsType.ShadowsSoft:
				light.shadows = GameData.EnableShadows ? LightShadows.Soft : LightShadows.None;
				break;
			case ApplySettingsType.ShadowsHard:
				light.shadows = GameData.EnableShadows ? LightShadows.Hard : LightShadows.None;
				break;
			case ApplySettingsType.Sound:
				audio.volume = GameData.SoundVolume;
				break;
			case ApplySettingsType.Music:
				// Example: a music volume of 0.8 with HalfVolume set gives 0.4.
				audio.volume = HalfVolume ? GameData.MusicVolume/2f : GameData.MusicVolume;
				break;
		}
	}
}
