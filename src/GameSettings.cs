/*
 * Each setter writes a static GameData field, then raises OnSettingsChanged even if the value is
 * unchanged, so listeners reapply.
 */
using System;
using UnityEngine;

public class GameSettings : MonoBehaviour
{
	public event Action OnSettingsChanged;

	public void SetShadows(bool enable)
	{
		GameData.EnableShadows = enable;
		OnSettingsChanged?.Invoke();
	}

	public void SetSoundVolume(float volume)
	{
		GameData.SoundVolume = volume;
		OnSettingsChanged?.Invoke();
	}

	public void SetMusicVolume(float volume)
	{
		GameData.MusicVolume = volume;
		OnSettingsChanged?.Invoke();
	}
}
