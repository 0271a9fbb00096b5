/*
 * Main menu. Continue loads the save and starts the game, new game deletes saved progress before
 * loading and starting, settings opens the settings screen, and quit goes through GameManager. The
 * authors and achievements buttons toggle two panels that exclude each other, and both panels are
 * closed every time the menu is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuUI : MonoBehaviour
{
    [SerializeField] private Button continueButton;
    [SerializeField] private Button newGameButton;
    [SerializeField] private Button settingsButton;
    [SerializeField] private Button authorsButton;
    [SerializeField] private Button achievementsButton;
    [SerializeField] private Button quitButton;
    
    [SerializeField] private GameObject authorsPanel;
    [SerializeField] private GameObject achievementsPanel;

    private void OnEnable()
    {
        CheckContinueAvailability();
        if (authorsPanel) authorsPanel.SetActive(false);
        if (achievementsPanel) achievementsPanel.SetActive(false);
    }

    private void Start()
    {
        continueButton.onClick.AddListener(OnContinueClicked);
        newGameButton.onClick.AddListener(OnNewGameClicked);
        settingsButton.onClick.AddListener(OnSettingsClicked);
        authorsButton.onClick.AddListener(OnAuthorsClicked);
        achievementsButton.onClick.AddListener(OnAchievementsClicked);
        quitButton.onClick.AddListener(OnQuitClicked);
    }

    private void CheckContinueAvailability()
    {
        bool hasSave = SaveManager.Instance.HasSaveOnDisk();
        // This check runs on every enable, so a save written during play makes continue usable
        // when the player returns to the menu.
        continueButton.interactable = hasSave;
    }

    private void OnContinueClicked()
    {
        SaveManager.Instance.LoadProgress();
        GameManager.Instance.StartGame();
    }

    private void OnNewGameClicked()
    {
        SaveManager.Instance.DeleteProgress();
        // Runs after DeleteProgress, so the old save is already removed when progress is loaded.
        SaveManager.Instance.LoadProgress();
        GameManager.Instance.StartGame();
    }

    private void OnSettingsClicked()
    {
        UIManager.Instance.ShowScreen(UIScreenType.Settings);
    }

    private void OnAuthorsClicked()
    {
        // Toggles the authors panel and always closes the achievements panel, so at most one of
        // the two is open.
        bool active = authorsPanel.activeSelf;
        authorsPanel.SetActive(!active);
        achievementsPanel.SetActive(false);
    }

    private void OnAchievementsClicked()
    {
        bool active = achievementsPanel.activeSelf;
        achievementsPanel.SetActive(!active);
        authorsPanel.SetActive(false);
    }

    private void OnQuitClicked()
    {
        GameManager.Instance.QuitGame();
    }
}
