/*
 * Treats the label's text at Awake as a translation key. Start writes its translation, and the
 * label is rewritten on each language change until the object is destroyed.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class LocalizedText : MonoBehaviour
{
    private TextMeshProUGUI text;
    private string key;

    private void Awake()
    {
        text = GetComponent<TextMeshProUGUI>();
        // This is read in Awake, before Start localizes the label and overwrites its text.
        key = text.text;
    }

    private void Start()
    {
        Localize();
        LocalizationManager.OnLanguageChange += OnLanguageChange;
    }

    private void OnDestroy()
    {
        LocalizationManager.OnLanguageChange -= OnLanguageChange;
    }

    private void OnLanguageChange()
    {
        Localize();
    }

    public void Localize(string newKey = null)
    {
        if (newKey != null) key = newKey;
        if (text != null && key != null)
        {
            text.text = LocalizationManager.GetTranslate(key);
        }
    }
}
