/*
 * Runs every manager's Init once per process behind a static flag, then starts loading the main
 * menu scene asynchronously on each Start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Bootstrap : MonoBehaviour
{
    [SerializeField] private string mainMenuSceneName = "MainMenu";
    
    private static bool _isInitialized = false;

    private void Start()
    {
        if (!_isInitialized)
        {
            SaveManager.Instance.Init();
            LocalizationManager.Instance.Init();
            // AudioManager is set up before GameManager, so its OnStateChanged handler is attached
            // when GameManager.Init sets the first state.
            AudioManager.Instance.Init();
            InputManager.Instance.Init();
            ObjectPooler.Instance.Init();
            UIManager.Instance.Init();
            GameManager.Instance.Init();

            _isInitialized = true;
        }

        LoadMainMenu();
    }

    private void LoadMainMenu()
    {
        SceneManager.LoadSceneAsync(mainMenuSceneName);
    }
}
