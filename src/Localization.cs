/*
 * Holds per-language lists of named texts set in the inspector and looks a text up by its name.
 * Only one static instance is kept. Lookup takes the list for the system language and falls back
 * to English. It returns the name itself when there is no list or no non-empty text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class LanguageTexts
{
    public SystemLanguage Language = SystemLanguage.English;
    public List<NamedText> Dictionary = new List<NamedText>();
}

[Serializable]
public class NamedText
{
    public string Name = string.Empty;
    [Multiline]
    public string Text = string.Empty;
}

[ExecuteInEditMode]
public class Localization : MonoBehaviour
{
    [SerializeField]
    List<LanguageTexts> WordList = new List<LanguageTexts>();

    static Localization _instance;

    private void Awake()
    {
        // A later duplicate destroys its whole GameObject, not only this component, so the first
        // instance stays registered.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            _instance = this;
        }
    }

    public static Localization Instance
    {
        get { return _instance; }
    }

    public string GetString(string name)
    {
        // The first entry whose language matches wins, so later entries for the same language are
        // ignored.
        var list = WordList
            .Where(d => d.Language == GameData.Language)
            .Select(d => d.Dictionary)
            .FirstOrDefault();

        if (list == null)
            list = WordList
                .Where(d => d.Language == SystemLanguage.English)
                .Select(d => d.Dictionary)
                .FirstOrDefault();

        if (list == null)
            return name;

        var text = list
            .Where(t => t.Name == name)
            .Select(t => t.Text)
            .FirstOrDefault();

        // For example, GetString("play") with no matching entry returns "play", so a missing text
        // shows its key.
        if (string.IsNullOrEmpty(text))
            return name;

        return text;
    }

    /// <summary>
    /// Получение текста по имени.
    /// </summary>
    /// <param name="val">Имя текстовой переменной.</param>
    /// <returns>Текст.</returns>
    public string this[string val]
    {
        get { return GetString(val); }
    }
}
