using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Translates keys into the selected language (0 English, 1 Russian) from a table in Resources. A key with no
/// translation is shown as it is.
/// </summary>
public class LocalizationManager : Singleton<LocalizationManager>
{
    [Serializable]
    private class TranslationEntry
    {
        public string key;
        public string en;
        public string ru;
    }

    [Serializable]
    private class TranslationTable
    {
        public List<TranslationEntry> entries = new List<TranslationEntry>();
    }

    [SerializeField] private string tableResource = "Localization";

    private static readonly Dictionary<string, string[]> _translations = new Dictionary<string, string[]>();

    public static int SelectedLanguage { get; private set; }

    public static event Action OnLanguageChange;

    /// <summary>
    /// Runs after SaveManager.Init, as the language comes from the saved settings.
    /// </summary>
    public void Init()
    {
        _translations.Clear();
        TextAsset table = Resources.Load<TextAsset>(tableResource);
        if (table != null)
        {
            foreach (TranslationEntry entry in JsonUtility.FromJson<TranslationTable>(table.text).entries)
            {
                _translations[entry.key] = new[] { entry.en, entry.ru };
            }
        }

        SelectedLanguage = SaveManager.Instance.Settings.LanguageID;
    }

    public static string GetTranslate(string key)
    {
        if (key != null && _translations.TryGetValue(key, out string[] texts) &&
            SelectedLanguage >= 0 && SelectedLanguage < texts.Length && !string.IsNullOrEmpty(texts[SelectedLanguage]))
        {
            return texts[SelectedLanguage];
        }
        return key;
    }

    /// <summary>
    /// Saves the choice at once, then lets every label re-translate itself.
    /// </summary>
    public void SetLanguage(int languageId)
    {
        SelectedLanguage = languageId;
        SaveManager.Instance.Settings.LanguageID = languageId;
        SaveManager.Instance.SaveSettings();
        OnLanguageChange?.Invoke();
    }
}
