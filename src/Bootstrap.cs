using UnityEngine;
using UnityEngine.SceneManagement;

public class Bootstrap : MonoBehaviour
{
    [SerializeField] private string mainMenuSceneName = "MainMenu";
    
    /// <summary>
    /// Static, so it survives scene loads: returning to a scene that holds a Bootstrap does not run
    /// the Init chain a second time.
    /// </summary>
    private static bool _isInitialized = false;

    private void Start()
    {
        if (!_isInitialized)
        {
            // Order matters: save data comes first so the audio settings can read saved volumes,
            // and GameManager comes last because its Init calls into InputManager.
            Singleton<SaveManager>.Instance.Init();
            Singleton<LocalizationManager>.Instance.Init();
            Singleton<AudioManager>.Instance.Init();
            Singleton<InputManager>.Instance.Init();
            Singleton<ObjectPooler>.Instance.Init();
            Singleton<UIManager>.Instance.Init();
            Singleton<GameManager>.Instance.Init();

            _isInitialized = true;
        }

        LoadMainMenu();
    }

    private void LoadMainMenu()
    {
        SceneManager.LoadSceneAsync(mainMenuSceneName);
    }
}
