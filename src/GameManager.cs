/*
 * Holds the game's current state, applies each state's time scale, input map and cursor lock, then
 * broadcasts the state through OnStateChanged. Init hooks scene loading and picks the first state
 * from the active scene's name. After that, loading the menu or gameplay scene by name drives
 * SetState. TogglePause switches only between Gameplay and Paused and does nothing in any other
 * state.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Глобальный менеджер состояний игры.
/// Контролирует паузу, передачу управления, смену сцен и окончание игры.
/// </summary>
public class GameManager : Singleton<GameManager>
{
    /// <summary>
    /// Текущее актуальное состояние игры.
    /// </summary>
    public GameState CurrentState { get; private set; }

    [SerializeField] private string mainMenuSceneName = "MainMenu";
    [SerializeField] private string gameplaySceneName = "Gameplay";

    /// <summary>
    /// Пробрасывается вовне для оповещения других систем об изменении состояния.
    /// </summary>
    public event Action<GameState> OnStateChanged;

    public void Init()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        
        // A scene whose name matches neither configured name starts in MainMenu.
        if (SceneManager.GetActiveScene().name == gameplaySceneName)
        {
            SetState(GameState.Gameplay);
        }
        else
        {
            SetState(GameState.MainMenu);
        }
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    /// <summary>
    /// Устанавливает новое состояние, позволяя переключать InputMaps и TimeScale.
    /// </summary>
    public void SetState(GameState newState)
    {
        // A repeated state is ignored, except MainMenu, which is reapplied and broadcast again,
        // for example when the menu scene loads while the state is already MainMenu.
        if (CurrentState == newState && newState != GameState.MainMenu) return;

        CurrentState = newState;
        
        switch (CurrentState)
        {
            case GameState.MainMenu:
                Time.timeScale = 1f;
                InputManager.Instance.EnableUIInput();
                Cursor.lockState = CursorLockMode.None;
                break;
            case GameState.Gameplay:
                Time.timeScale = 1f;
                InputManager.Instance.EnableGameplayInput();
                Cursor.lockState = CursorLockMode.Locked;
                break;
            case GameState.Paused:
            case GameState.Inventory:
            case GameState.LevelUp:
                Time.timeScale = 0f;
                InputManager.Instance.EnableUIInput();
                Cursor.lockState = CursorLockMode.None;
                break;
            // Cutscene leaves the cursor lock as the previous state set it.
            case GameState.Cutscene:
                Time.timeScale = 1f;
                InputManager.Instance.EnableCutsceneInput();
                break;
            case GameState.GameOver:
            case GameState.Victory:
                // GameOver and Victory run time at half speed instead of stopping it.
                Time.timeScale = 0.5f;
                InputManager.Instance.EnableUIInput();
                Cursor.lockState = CursorLockMode.None;
                break;
        }

        // Listeners run after time scale, input and cursor have already switched, so they see the
        // new settings.
        OnStateChanged?.Invoke(CurrentState);
    }

    public void StartGame()
    {
        SceneManager.LoadScene(gameplaySceneName);
    }

    public void ReturnToMenu()
    {
        SceneManager.LoadScene(mainMenuSceneName);
    }

    public void ReloadLevel()
    {
        // Reloading by build index reloads the active scene, and its sceneLoaded callback then
        // reapplies the state if the name matches a configured one.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void TogglePause()
    {
        if (CurrentState == GameState.Gameplay)
        {
            SetState(GameState.Paused);
        }
        else if (CurrentState == GameState.Paused)
        {
            SetState(GameState.Gameplay);
        }
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == mainMenuSceneName)
        {
            SetState(GameState.MainMenu);
        }
        else if (scene.name == gameplaySceneName)
        {
            SetState(GameState.Gameplay);
        }
    }
}
