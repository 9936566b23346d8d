/// <summary>
/// Settings an ApplySettings component can follow; the scenes use Sound and Music.
/// </summary>
public enum ApplySettingsType
{
	ShadowsSoft,
	ShadowsHard,
	Sound,
	Music
}
