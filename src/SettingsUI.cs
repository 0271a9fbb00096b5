/*
 * Settings screen for music and effects volume and for language. OnEnable copies the current
 * volumes and language into the controls. Slider changes push volumes to AudioManager and refresh
 * the percent labels, and the language buttons select id 0 or 1 and move the marker. Back picks
 * its target screen from the game state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SettingsUI : MonoBehaviour
{
    [Header("Audio")]
    [SerializeField] private Slider musicSlider;
    [SerializeField] private Slider sfxSlider;
    [SerializeField] private TextMeshProUGUI musicValueText; // Optional: shows "80%"
    [SerializeField] private TextMeshProUGUI sfxValueText;

    [Header("Localization")]
    [SerializeField] private Button englishButton;
    [SerializeField] private Button russianButton;
    [SerializeField] private Image enSelectedImage; // Checkmark or highlight
    [SerializeField] private Image ruSelectedImage;

    [SerializeField] private Button backButton;

    private void OnEnable()
    {
        LoadValues();
    }

    private void Start()
    {
        musicSlider.onValueChanged.AddListener(OnMusicVolumeChanged);
        sfxSlider.onValueChanged.AddListener(OnSFXVolumeChanged);
        
        englishButton.onClick.AddListener(() => OnLanguageChanged(0));
        russianButton.onClick.AddListener(() => OnLanguageChanged(1));
        
        backButton.onClick.AddListener(OnBackClicked);
    }

    private void LoadValues()
    {
        // Sync with AudioManager
        float music = AudioManager.Instance.MusicVolume;
        float sfx = AudioManager.Instance.SFXVolume;
        
        // Once Start has added listeners, setting a slider here can raise onValueChanged, which
        // writes the same volume back to AudioManager.
        musicSlider.value = music;
        sfxSlider.value = sfx;
        UpdateTexts(music, sfx);

        UpdateLanguageVisuals(LocalizationManager.SelectedLanguage);
    }

    // --- Volume Logic ---
    private void OnMusicVolumeChanged(float value)
    {
        AudioManager.Instance.SetMusicVolume(value);
        UpdateTexts(value, sfxSlider.value);
    }

    private void OnSFXVolumeChanged(float value)
    {
        AudioManager.Instance.SetSFXVolume(value);
        UpdateTexts(musicSlider.value, value);
    }

    private void UpdateTexts(float music, float sfx)
    {
        // Slider values are scaled by 100, so 0.8 shows as 80%.
        if (musicValueText) musicValueText.text = (Mathf.RoundToInt(music * 100)) + "%";
        if (sfxValueText) sfxValueText.text = (Mathf.RoundToInt(sfx * 100)) + "%";
    }

    // --- Localization Logic ---
    private void OnLanguageChanged(int langId)
    {
        LocalizationManager.Instance.SetLanguage(langId);
        UpdateLanguageVisuals(langId);
    }

    private void UpdateLanguageVisuals(int langId)
    {
        // Id 0 lights the English marker and id 1 the Russian one; any other id hides both.
        if(enSelectedImage) enSelectedImage.enabled = (langId == 0);
        if(ruSelectedImage) ruSelectedImage.enabled = (langId == 1);
    }

    private void OnBackClicked()
    {
        // The main menu state returns to the main menu, and any other state returns to the pause
        // menu.
        if (GameManager.Instance.CurrentState == GameState.MainMenu)
            UIManager.Instance.ShowScreen(UIScreenType.MainMenu);
        else
            UIManager.Instance.ShowScreen(UIScreenType.PauseMenu);
    }
}
