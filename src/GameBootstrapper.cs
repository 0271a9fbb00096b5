/*
 * Before the first scene loads, instantiates the AppCore prefab from Resources, keeps it alive
 * across scene loads, and initializes the managers in a fixed order.
 */
using UnityEngine;

public static class GameBootstrapper
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void Initialize()
    {
        GameObject appCore = Resources.Load("AppCore") as GameObject;
        Object.DontDestroyOnLoad(Object.Instantiate(appCore));

        SaveManager.Instance.Init();
        LocalizationManager.Instance.Init();
        InputManager.Instance.Init();
        AudioManager.Instance.Init();
        ObjectPooler.Instance.Init();
        UIManager.Instance.Init();
        GameManager.Instance.Init();
    }
}
