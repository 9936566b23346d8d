/*
 * Holds the game's saved settings and player identity as static properties backed by PlayerPrefs.
 * On first access, each getter reads its key and caches the value in a private static field. That
 * field starts at a sentinel meaning "not loaded yet". After the first read, the getter returns
 * the cache. Each setter updates the cache and writes to PlayerPrefs only when the new value
 * differs from the cached one. Booleans are stored as the ints 1 or 0, while the two place indices
 * and the user id are stored as strings and parsed.
 */
using UnityEngine;

public static class GameData
{
    public const string MenuScene = "MainMenu";
    public const string GameScene = "Game";

    public static int LastWorldPlace
    {
        get
        {
            // -2 marks "not loaded" because -1 is the default returned when the key is absent;
            // int.Parse throws FormatException if the stored string is not an integer.
            if (_lastWorldPlace == -2)
                _lastWorldPlace = int.Parse(PlayerPrefs.GetString("lastWorldPlace", "-1"));

            return _lastWorldPlace;
        }

        set
        {
            // The comparison is against the cache, so assigning the same value again makes no
            // PlayerPrefs call.
            if (value != _lastWorldPlace)
            {
                _lastWorldPlace = value;
                PlayerPrefs.SetString("lastWorldPlace", _lastWorldPlace.ToString());
            }
        }
    }
    public static int LastPlace
    {
        get
        {
            if (_lastPlace == -2)
                _lastPlace = int.Parse(PlayerPrefs.GetString("lastPlace", "-1"));

            return _lastPlace;
        }

        set
        {
            if (value != _lastPlace)
            {
                _lastPlace = value;
                PlayerPrefs.SetString("lastPlace", _lastPlace.ToString());
            }
        }
    }
    public static bool Review
    {
        get
        {
            // Any negative cache means unread; -1 works as the marker because only 0 and 1 are
            // ever stored.
            if (_review < 0)
                _review = PlayerPrefs.GetInt("review", 0);

            // Any stored int other than 1, including the default 0, reads as false.
            return _review == 1;
        }

        set
        {
            int val = value ? 1 : 0;

            if (val != _review)
            {
                _review = val;
                PlayerPrefs.SetInt("review", _review);
            }
        }
    }
    public static bool FirstRun
    {
        get
        {
            // The default of 1 makes a fresh install report true until something assigns false.
            if (_firstRun < 0)
                _firstRun = PlayerPrefs.GetInt("firstRun", 1);

            return _firstRun == 1;
        }

        set
        {
            int val = value ? 1 : 0;

            if (val != _firstRun)
            {
                _firstRun = val;
                PlayerPrefs.SetInt("firstRun", _firstRun);
            }
        }
    }
    public static SystemLanguage Language
    {
        get
        {
            // Not stored or cached: this is the device's current system language, which
            // Localization uses to choose its texts.
            return Application.systemLanguage;
        }
    }
    public static bool LowPerformance
    {
        get
        {
            if (_lowPerf < 0)
                _lowPerf = PlayerPrefs.GetInt("lowPerf", 0);

            return _lowPerf == 1;
        }

        set
        {
            int val = value ? 1 : 0;

            if (val != _lowPerf)
            {
                _lowPerf = val;
                PlayerPrefs.SetInt("lowPerf", _lowPerf);
            }
        }
    }
    public static bool EnableShadows
    {
        get
        {
            if (_shadows < 0)
                _shadows = PlayerPrefs.GetInt("shadows", 1);

            return _shadows == 1;
        }

        set
        {
            int val = value ? 1 : 0;

            if (val != _shadows)
            {
                _shadows = val;
                PlayerPrefs.SetInt("shadows", _shadows);
            }
        }
    }
    public static float MusicVolume
    {
        get
        {
            // A negative float means not loaded; a missing key gives 0.5 here and 1.0 for
            // SoundVolume.
            if (_volumeMusic < 0f)
                _volumeMusic = PlayerPrefs.GetFloat("volumeMusic", 0.5f);

            return _volumeMusic;
        }

        set
        {
            if (value != _volumeMusic)
            {
                _volumeMusic = value;
                PlayerPrefs.SetFloat("volumeMusic", _volumeMusic);
            }
        }
    }
    public static float SoundVolume
    {
        get
        {
            if (_volume < 0f)
                _volume = PlayerPrefs.GetFloat("volume", 1.0f);

            return _volume;
        }

        set
        {
            if (value != _volume)
            {
                _volume = value;
                PlayerPrefs.SetFloat("volume", _volume);
            }
        }
    }

    public static long UserId
    {
        get
        {
            // Same -2 scheme as LastWorldPlace, but parsed as a long; -1 is the default when no id
            // has been stored.
            if (_userId == -2)
                _userId = long.Parse(PlayerPrefs.GetString("userId", "-1"));

            return _userId;
        }

        set
        {
            if (value != _userId)
            {
                _userId = value;
                PlayerPrefs.SetString("userId", _userId.ToString());
            }
        }
    }
    public static string UserKey
    {
        get
        {
            // null means not loaded; an absent key gives the empty string, so after the first read
            // the cache stays non-null unless null is assigned.
            if (_userKey == null)
                _userKey = PlayerPrefs.GetString("userKey", string.Empty);

            return _userKey;
        }

        set
        {
            if (_userKey != value)
            {
                _userKey = value;
                PlayerPrefs.SetString("userKey", _userKey);
            }
        }
    }

    /// <summary>
    /// Initial values are the not-loaded sentinels the getters test for: -2 for string-backed
    /// numbers, -1 for ints and floats, null for the key.
    /// </summary>
    static long _userId = -2;
    static string _userKey = null;
    static float _volume = -1;
    static float _volumeMusic = -1;
    static int _shadows = -1;
    static int _lowPerf = -1;
    static int _firstRun = -1;
    static int _review = -1;
    static int _lastPlace = -2;
    static int _lastWorldPlace = -2;
}
