using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : GameTest
{
    private static bool Shown(string screen) =>
        EngineLoop.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>(true)).First(t => t.name == screen).gameObject.activeInHierarchy;
    private static T Child<T>(string parent, string child) => Find<Transform>(parent).Find(child).GetComponent<T>();
    private static string Label(string button) => Child<TMPro.TextMeshProUGUI>(button, "Label").text;
    private static AudioSource Music => AudioManager.Instance.GetComponents<AudioSource>()[0];

    [Fact]
    public void StartsAtTheMainMenuWithItsMusic()
    {
        Boot();
        Assert.Equal(GameState.MainMenu, GameManager.Instance.CurrentState);
        Assert.True(Shown("MainMenu"));
        Assert.False(Shown("HUD"));
        Assert.Equal("MenuTheme", Music.clip.name);
        Assert.True(Music.isPlaying);
        Wait(2f);
        Assert.Equal(1f, Music.volume);
        Assert.False(Find<UnityEngine.UI.Button>("ContinueButton").interactable);
    }

    [Fact]
    public void BootstrapInitialisesOnceAndLoadsTheMainMenu()
    {
        Boot("Boot");
        int Holders() => EngineLoop.Roots().Count(r => r.name == "--- POOLS ---");
        new GameObject("Bootstrap").AddComponent<Bootstrap>();
        Frames(2);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(2, Holders());

        SceneManager.LoadScene("Boot");
        Frames();
        new GameObject("Bootstrap").AddComponent<Bootstrap>();
        Frames(2);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(2, Holders());
    }

    [Fact]
    public void NewGameStartsAfreshWithGameplayInputAndMusic()
    {
        Boot();
        SaveManager.Instance.Progress.SoulsCollected = 9;
        SaveManager.Instance.SaveProgress();
        Click("NewGameButton");
        Assert.Equal("Gameplay", SceneManager.GetActiveScene().name);
        Assert.Equal(GameState.Gameplay, GameManager.Instance.CurrentState);
        Assert.True(Shown("HUD"));
        Assert.Equal(0, SaveManager.Instance.Progress.SoulsCollected);
        Assert.False(SaveManager.Instance.HasSaveOnDisk());
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Wait(2f);
        Assert.Equal("ExplorationTheme", Music.clip.name);
        Assert.Equal(1f, Music.volume);
    }

    [Fact]
    public void ContinueNeedsASaveAndPanelsToggleOneAtATime()
    {
        Boot();
        SaveManager.Instance.Progress.SoulsCollected = 7;
        SaveManager.Instance.SaveProgress();
        EngineLoop.Reset();
        Boot();
        Assert.True(Find<UnityEngine.UI.Button>("ContinueButton").interactable);

        Click("AuthorsButton");
        Assert.True(Shown("AuthorsPanel"));
        Click("AchievementsButton");
        Assert.True(Shown("AchievementsPanel"));
        Assert.False(Shown("AuthorsPanel"));
        Click("AchievementsButton");
        Assert.False(Shown("AchievementsPanel"));

        Click("ContinueButton");
        Assert.Equal("Gameplay", SceneManager.GetActiveScene().name);
        Assert.Equal(7, SaveManager.Instance.Progress.SoulsCollected);
    }

    [Fact]
    public void QuitSavesSettingsAndProgress()
    {
        Boot();
        SaveManager.Instance.Settings.SFXVolume = 0.5f;
        SaveManager.Instance.Progress.HighScore = 12;
        Click("QuitButton");
        Assert.True(Application.isQuitting);

        EngineLoop.Reset();
        Boot();
        Assert.Equal(0.5f, AudioManager.Instance.SFXVolume);
        Assert.Equal(12, SaveManager.Instance.Progress.HighScore);
    }

    [Fact]
    public void SettingsSetAndKeepVolumesAndLanguageAndGoBack()
    {
        Boot();
        Click("SettingsButton");
        Assert.True(Shown("Settings"));
        Find<UnityEngine.UI.Slider>("MusicSlider").value = 0.3f;
        Assert.Equal("30%", Text("MusicValue"));
        Assert.Equal(0.3f, AudioManager.Instance.MusicVolume);
        Click("RussianButton");
        Assert.Equal("Назад", Label("BackButton"));
        Assert.True(Child<UnityEngine.UI.Image>("RussianButton", "Selected").enabled);
        Assert.False(Child<UnityEngine.UI.Image>("EnglishButton", "Selected").enabled);
        Click("BackButton");
        Assert.True(Shown("MainMenu"));

        EngineLoop.Reset();
        Boot();
        Assert.Equal(0.3f, AudioManager.Instance.MusicVolume);
        Assert.Equal("Новая игра", Label("NewGameButton"));
        Assert.Equal("Missing key", LocalizationManager.GetTranslate("Missing key"));
        Click("SettingsButton");
        Click("EnglishButton");
        Click("BackButton");
        Assert.Equal("New Game", Label("NewGameButton"));
    }

    [Fact]
    public void EscapePausesAndThePauseMenuResumesSetsAndLeaves()
    {
        Boot("Gameplay");
        Tap("<Keyboard>/escape");
        Assert.Equal(GameState.Paused, GameManager.Instance.CurrentState);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Shown("PauseMenu"));
        Tap("<Keyboard>/escape");
        Assert.Equal(GameState.Gameplay, GameManager.Instance.CurrentState);
        Assert.True(Shown("HUD"));

        Tap("<Keyboard>/escape");
        Click("ResumeButton");
        Assert.Equal(1f, Time.timeScale);
        Tap("<Keyboard>/escape");
        Click("SettingsButton");
        Click("BackButton");
        Assert.True(Shown("PauseMenu"));
        Click("MenuButton");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.True(Shown("MainMenu"));
    }

    [Fact]
    public void InventoryKeyTogglesTheGridOnlyDuringGameplay()
    {
        Boot("Gameplay");
        Tap("<Keyboard>/i");
        Assert.Equal(GameState.Inventory, GameManager.Instance.CurrentState);
        Assert.True(Shown("Inventory"));
        Assert.Equal(16, Find<Transform>("Grid").childCount);
        Tap("<Keyboard>/i");
        Assert.Equal(GameState.Gameplay, GameManager.Instance.CurrentState);
        Assert.True(Shown("HUD"));

        Tap("<Keyboard>/escape");
        Tap("<Keyboard>/i");
        Assert.Equal(GameState.Paused, GameManager.Instance.CurrentState);
    }

    [Fact]
    public void InputFollowsTheState()
    {
        Boot("Gameplay");
        int interacts = 0;
        InputManager.Instance.OnInteract += () => interacts++;
        Tap("<Keyboard>/e");
        GameManager.Instance.SetState(GameState.Cutscene);
        Tap("<Keyboard>/e");
        Tap("<Keyboard>/escape");
        Assert.Equal(GameState.Cutscene, GameManager.Instance.CurrentState);
        GameManager.Instance.SetState(GameState.MainMenu);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Tap("<Keyboard>/e");
        Assert.Equal(1, interacts);
    }

    [Fact]
    public void MusicCrossfadesPerStateAndSoundsFollowTheVolumes()
    {
        Boot();
        var audio = AudioManager.Instance;
        var clip = Resources.Load<AudioClip>("CombatTheme");
        Wait(2f);
        GameManager.Instance.SetState(GameState.Gameplay);
        Wait(0.5f);
        Assert.Equal("MenuTheme", Music.clip.name);
        Assert.InRange(Music.volume, 0.05f, 0.5f);
        Wait(1.5f);
        Assert.Equal("ExplorationTheme", Music.clip.name);
        GameManager.Instance.SetState(GameState.GameOver);
        Wait(5f);
        Assert.False(Music.isPlaying);

        audio.SetSFXVolume(0.5f);
        audio.PlaySFX(clip, 0f);
        var ui = audio.GetComponents<AudioSource>()[1];
        Assert.Equal(("CombatTheme", 0.5f), ui.Sounding().Select(s => (s.clip.name, s.volume)).Single());

        audio.PlayWorldSFX(clip, new Vector3(4, 0, 0), 0f);
        var sfx = EngineLoop.Roots().SelectMany(r => r.GetComponentsInChildren<PooledAudioSource>()).Single();
        var source = sfx.GetComponent<AudioSource>();
        Assert.Equal((new Vector3(4, 0, 0), 0.5f, 1f), (sfx.transform.position, source.volume, source.spatialBlend));
        Wait(1.1f);
        Assert.False(sfx.gameObject.activeSelf);
        Assert.Same(sfx.gameObject, ObjectPooler.Instance.poolDictionary["SFX"].Last());
    }
}
