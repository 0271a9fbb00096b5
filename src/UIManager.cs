/*
 * Owns the menu and HUD panels and shows at most one of its main screens at a time, driven mostly
 * by game state changes. Init subscribes HandleGameStateChanged and the inventory toggle,
 * initialises the inventory panel and hides everything, so GameManager and InputManager must
 * already exist. Each state change hides all panels and then activates the matching one. Button
 * handlers, OpenPanel and the inventory toggle only request state changes and let that handler
 * redraw. It also spawns timed text popups and runs an unscaled fade to black before returning to
 * the menu.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class UIManager : Singleton<UIManager>
{
    [SerializeField] private TutorialUI tutorialUI;
    [SerializeField] private MainMenuUI mainMenuUI;
    [SerializeField] private InGameUI inGameUI;
    [SerializeField] private SettingsUI settingsUI;
    [SerializeField] private PauseUI pauseUI;
    [SerializeField] private LevelUpUI levelUpUI;
    [SerializeField] private InventoryUI inventoryUI;
    [SerializeField] private BossHealthUI bossHealthUI;
    [SerializeField] private GameObject gameOverScreen;
    [SerializeField] private GameObject victoryScreen;
    [SerializeField] private GameObject loadingScreen;
    [SerializeField] private DialogueUI dialogueUI;
    [SerializeField] private GameObject popupPrefab;
    [SerializeField] private Transform popupContainer;

    /// <summary>
    /// Full-screen CanvasGroup that FinalFadeAndExit fades in; it is hidden again when the main
    /// menu state is entered.
    /// </summary>
    [SerializeField] private CanvasGroup fadeOverlay;

    public TutorialUI TutorialUI => tutorialUI;
    public InGameUI InGameUI => inGameUI;
    public MainMenuUI MainMenuUI => mainMenuUI;
    public DialogueUI DialogueUI => dialogueUI;
    public BossHealthUI BossHealthUI => bossHealthUI;
    public InventoryUI InventoryUI => inventoryUI;

    /// <summary>
    /// Set by ShowScreen even when the requested panel reference is missing, so it records the
    /// request, not what is visible.
    /// </summary>
    public UIScreenType CurrentScreen { get; private set; }

    public void Init()
    {
        GameManager.Instance.OnStateChanged += HandleGameStateChanged;
        InputManager.Instance.OnInventoryToggle += ToggleInventory;
        if (inventoryUI) inventoryUI.Init();
        HideAllScreens();
    }

    /// <summary>
    /// Each Instance is checked because the other singletons may already be gone when this one is
    /// destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnStateChanged -= HandleGameStateChanged;
        }
        if (InputManager.Instance != null) InputManager.Instance.OnInventoryToggle -= ToggleInventory;
    }

    public void ShowScreen(UIScreenType type)
    {
        // Every panel is turned off first so switching never leaves two open, and None therefore
        // hides all of them. Dialogue, boss health and tutorial panels are not touched here.
        CurrentScreen = type;

        if (mainMenuUI) mainMenuUI.gameObject.SetActive(false);
        if (inGameUI) inGameUI.gameObject.SetActive(false);
        if (settingsUI) settingsUI.gameObject.SetActive(false);
        if (pauseUI) pauseUI.gameObject.SetActive(false);
        if (levelUpUI) levelUpUI.gameObject.SetActive(false);
        if (inventoryUI) inventoryUI.gameObject.SetActive(false);
        
        if (gameOverScreen) gameOverScreen.SetActive(false);
        if (victoryScreen) victoryScreen.SetActive(false);
        if (loadingScreen) loadingScreen.SetActive(false);

        switch (type)
        {
            case UIScreenType.MainMenu:
                if (mainMenuUI) mainMenuUI.gameObject.SetActive(true);
                break;
            case UIScreenType.HUD:
                if (inGameUI) inGameUI.gameObject.SetActive(true);
                break;
            case UIScreenType.Settings:
                if (settingsUI) settingsUI.gameObject.SetActive(true);
                break;
            case UIScreenType.PauseMenu:
                if (pauseUI) pauseUI.gameObject.SetActive(true);
                break;
            case UIScreenType.LevelUp:
                if (levelUpUI) levelUpUI.gameObject.SetActive(true);
                break;
            case UIScreenType.Inventory:
                if (inventoryUI) inventoryUI.gameObject.SetActive(true);
                break;
            case UIScreenType.GameOver:
                if (gameOverScreen) gameOverScreen.SetActive(true);
                break;
            case UIScreenType.Victory:
                if (victoryScreen) victoryScreen.SetActive(true);
                break;
            case UIScreenType.Loading:
                if (loadingScreen) loadingScreen.SetActive(true);
                break;
        }
    }

    private void HideAllScreens()
    {
        ShowScreen(UIScreenType.None);
    }

    private void HandleGameStateChanged(GameState state)
    {
        HideAllScreens();
        switch (state)
        {
            case GameState.Boot:
                ShowScreen(UIScreenType.Loading);
                break;
            case GameState.MainMenu:
                ShowScreen(UIScreenType.MainMenu);
                // The overlay of a finished level lives on with this canvas and would cover the menu.
                if (fadeOverlay != null) fadeOverlay.gameObject.SetActive(false);
                break;
            case GameState.Gameplay:
                ShowScreen(UIScreenType.HUD);
                break;
            case GameState.Paused:
                ShowScreen(UIScreenType.PauseMenu);
                break;
            case GameState.Inventory:
                ShowScreen(UIScreenType.Inventory);
                break;
            case GameState.LevelUp:
                ShowScreen(UIScreenType.LevelUp);
                break;
            case GameState.GameOver:
                ShowScreen(UIScreenType.GameOver);
                break;
            case GameState.Victory:
                ShowScreen(UIScreenType.Victory);
                break;
            // Cutscene adds no screen, so everything stays hidden from the HideAllScreens call
            // above.
            case GameState.Cutscene:
                break;
        }
    }

    /// <summary>
    /// Button handlers for UI events; each only asks GameManager, and any screen change follows
    /// through its state event.
    /// </summary>
    public void Button_Resume()
    {
        GameManager.Instance.TogglePause();
    }

    public void Button_Restart()
    {
        GameManager.Instance.ReloadLevel();
    }

    public void Button_GoToMenu()
    {
        GameManager.Instance.ReturnToMenu();
    }

    public void Button_Quit()
    {
        GameManager.Instance.QuitGame();
    }

    public void ShowPopup(string text)
    {
        if (popupPrefab == null)
        {
            return;
        }
        
        // Each popup is a fresh instance under the container and is destroyed after three seconds,
        // so several can be on screen at once.
        GameObject currentPopup = Instantiate(popupPrefab, popupContainer);
        TextMeshProUGUI textComp = currentPopup.GetComponentInChildren<TextMeshProUGUI>();
        if (textComp)
        {
            textComp.text = text;
        }

        Destroy(currentPopup, 3.0f);
    }

    /// <summary>
    /// Only LevelUp, HUD and Inventory map to a state; other screen types are ignored.
    /// </summary>
    public void OpenPanel(UIScreenType type)
    {
        switch (type)
        {
            case UIScreenType.LevelUp:
                GameManager.Instance.SetState(GameState.LevelUp);
                break;
            case UIScreenType.HUD:
                GameManager.Instance.SetState(GameState.Gameplay);
                break;
            case UIScreenType.Inventory:
                GameManager.Instance.SetState(GameState.Inventory);
                break;
        }
    }

    /// <summary>
    /// Only Gameplay and Inventory flip into each other; in any other state, such as Paused, the
    /// key does nothing.
    /// </summary>
    private void ToggleInventory()
    {
        if (GameManager.Instance.CurrentState == GameState.Gameplay)
        {
            GameManager.Instance.SetState(GameState.Inventory);
        }
        else if (GameManager.Instance.CurrentState == GameState.Inventory)
        {
            GameManager.Instance.SetState(GameState.Gameplay);
        }
    }

    public void FinalFadeAndExit(float duration, float waitTime)
    {
        // Without an overlay the return to the menu happens at once.
        if (fadeOverlay == null)
        {
            GameManager.Instance.ReturnToMenu();
            return;
        }

        fadeOverlay.gameObject.SetActive(true);
        // Starting from transparent makes each fade begin fresh, even if an earlier fade left the
        // overlay opaque.
        fadeOverlay.alpha = 0f;

        // SetUpdate(true) and the ignore-time-scale flag make both the fade and the delay use
        // unscaled time, so they still run when Time.timeScale is zero. For example, a duration of
        // 1 and a waitTime of 2 return to the menu about three seconds after the call.
        fadeOverlay.DOFade(1f, duration).SetUpdate(true).OnComplete(() =>
        {
            DOVirtual.DelayedCall(waitTime, () =>
            {
                GameManager.Instance.ReturnToMenu();
            }, true).SetUpdate(true);
        });
    }
}
