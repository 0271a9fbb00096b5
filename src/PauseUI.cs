/*
 * Wires the pause menu buttons: resume toggles pause through GameManager, settings opens the
 * settings screen, and menu returns to the main menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseUI : MonoBehaviour
{
    [SerializeField] private Button resumeButton;
    [SerializeField] private Button settingsButton;
    [SerializeField] private Button menuButton;

    private void Start()
    {
        resumeButton.onClick.AddListener(OnResumeClicked);
        settingsButton.onClick.AddListener(OnSettingsClicked);
        menuButton.onClick.AddListener(OnMenuClicked);
    }

    private void OnResumeClicked()
    {
        // Resumes by toggling, which relies on the game being paused while this menu is clickable.
        GameManager.Instance.TogglePause();
    }

    private void OnSettingsClicked()
    {
        UIManager.Instance.ShowScreen(UIScreenType.Settings);
    }

    private void OnMenuClicked()
    {
        GameManager.Instance.ReturnToMenu();
    }

    private void OnQuitClicked()
    {
        GameManager.Instance.QuitGame();
    }
}
