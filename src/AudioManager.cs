using DG.Tweening;
using UnityEngine;

/// <summary>
/// Центральный менеджер аудио. Отвечает за проигрывание 2D/3D звуков и фоновой музыки,
/// поддерживает кроссфейды (поочередное затухание и появление музыки) через DOTween.
/// </summary>
public class AudioManager : Singleton<AudioManager>
{
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioSource uiSource;

    [Header("Music Themes")]
    [SerializeField] private AudioClip menuTheme;
    [SerializeField] private AudioClip explorationTheme;
    [SerializeField] private AudioClip combatTheme;
    [SerializeField] private AudioClip bossTheme;

    [Header("Settings")]
    [SerializeField] private float defaultFadeDuration = 1.5f;
    [SerializeField] private string sfxPoolTag = "SFX";

    public float MusicVolume { get; private set; } = 1f;
    public float SFXVolume { get; private set; } = 1f;

    private bool _isMusicFading = false;

    /// <summary>
    /// Инициализация: добавление источников если их нет, подписка на State.
    /// </summary>
    public void Init()
    {
        // Sources created here are 2D looping or one-shot defaults; assigned sources get the same
        // flags below.
        if (musicSource == null)
        {
            musicSource = gameObject.AddComponent<AudioSource>();
        }

        if (uiSource == null)
        {
            uiSource = gameObject.AddComponent<AudioSource>();
        }

        musicSource.loop = true;
        musicSource.playOnAwake = false;
        musicSource.spatialBlend = 0f;

        uiSource.loop = false;
        uiSource.playOnAwake = false;
        uiSource.spatialBlend = 0f;

        LoadSettings();

        // Without a GameManager instance no music follows state changes and nothing plays at
        // startup.
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnStateChanged += HandleStateMusic;
            // Applies the current state at once, because the event only reports later changes.
            HandleStateMusic(GameManager.Instance.CurrentState);
        }
    }

    private void OnDestroy()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.OnStateChanged -= HandleStateMusic;
        }
    }

    private void LoadSettings()
    {
        if (SaveManager.Instance != null && SaveManager.Instance.Settings != null)
        {
            MusicVolume = SaveManager.Instance.Settings.MusicVolume;
            SFXVolume = SaveManager.Instance.Settings.SFXVolume;
        }
        else
        {
            MusicVolume = 1f;
            SFXVolume = 1f;
        }

        UpdateSourceVolumes();
    }

    /// <summary>
    /// Paused is not listed, so the music keeps playing while the game is paused.
    /// </summary>
    private void HandleStateMusic(GameState state)
    {
        switch (state)
        {
            case GameState.MainMenu:
                PlayMusic(menuTheme);
                break;
            case GameState.Gameplay:
            case GameState.Inventory:
            case GameState.LevelUp:
            case GameState.Cutscene:
                PlayExplorationMusic();
                break;
            case GameState.GameOver:
            case GameState.Victory:
                // A two-second fade, measured in scaled time, so with the 0.5 time scale of these
                // states it lasts longer in real time (assuming the tweens use scaled time).
                StopMusic(2f);
                break;
        }
    }

    /// <summary>Окончательная переехода на музыку исследования (тихой разведки).</summary>
    public void PlayExplorationMusic()
    {
        PlayMusic(explorationTheme);
    }

    /// <summary>Переход на музыку боя.</summary>
    public void PlayCombatMusic()
    {
        PlayMusic(combatTheme);
    }

    /// <summary>Переход на эпическую боссовую музыку.</summary>
    public void PlayBossMusic()
    {
        PlayMusic(bossTheme);
    }

    /// <summary>Переход на музыку главного меню.</summary>
    public void PlayMenuMusic()
    {
        PlayMusic(menuTheme);
    }

    /// <summary>
    /// Проигрывает конкретное музыкальное произведение с кроссфейдом.
    /// </summary>
    public void PlayMusic(AudioClip clip, bool loop = true, float fadeDuration = -1f)
    {
        if (clip == null) return;
        
        // Если на грамофоне будет то же самое - игнорим
        // A crossfade still under way may be heading to another clip.
        if (musicSource.clip == clip && musicSource.isPlaying && !_isMusicFading) return;

        // Zero or negative selects the default, so a caller cannot ask for an instant switch.
        float duration = fadeDuration > 0f ? fadeDuration : defaultFadeDuration;

        // When music is already playing, the total duration is split in half: for example 1.5 s
        // becomes 0.75 s of fade-out and then 0.75 s of fade-in.
        if (musicSource.isPlaying)
        {
            _isMusicFading = true;
            // Kills any running fade so two crossfades cannot fight over the volume.
            musicSource.DOKill();
            
            // Сначала фейдим текущую
            musicSource.DOFade(0f, duration / 2f).OnComplete(() =>
            {
                // А потом наплавляем новую
                StartPlayMusic(clip, loop, duration / 2f);
            });
        }
        else
        {
            StartPlayMusic(clip, loop, duration);
        }
    }

    private void StartPlayMusic(AudioClip clip, bool loop, float duration)
    {
        musicSource.clip = clip;
        musicSource.loop = loop;
        // Starts silent so the tween below can fade it in up to the saved MusicVolume.
        musicSource.volume = 0f;
        musicSource.Play();
        
        musicSource.DOKill();
        musicSource.DOFade(MusicVolume, duration).OnComplete(() =>
        {
            _isMusicFading = false;
        });
    }

    /// <summary>
    /// Стоп музыки мягким затуханием.
    /// </summary>
    public void StopMusic(float fadeDuration = 1f)
    {
        // Cancels any fade-in in progress, whose OnComplete would otherwise leave _isMusicFading
        // as it was.
        musicSource.DOKill();
        musicSource.DOFade(0f, fadeDuration).OnComplete(() =>
        {
            musicSource.Stop();
        });
    }

    /// <summary>
    /// Проигрывает 2D звук ИНТЕРФЕЙСА, не зависящий от игрового пространства (например, клики мышью).
    /// </summary>
    public void PlaySFX(AudioClip clip, float pitchVar = 0.1f, float volumeMult = 1f)
    {
        if (clip == null) return;

        // Pitch is randomised on the shared UI source, so for example pitchVar 0.1 gives a pitch
        // between 0.9 and 1.1 that stays set until the next call.
        uiSource.pitch = 1f + Random.Range(-pitchVar, pitchVar);
        // PlayOneShot scales by the source volume, which SetSFXVolume sets to SFXVolume.
        uiSource.PlayOneShot(clip, volumeMult);
    }

    /// <summary>
    /// Воспроизводит звук в пространстве мира через PooledAudioSource.
    /// </summary>
    public void PlayWorldSFX(AudioClip clip, Vector3 position, float pitchVar = 0.1f, float volumeMult = 1f)
    {
        if (clip == null) return;

        // Uses the pooled object with the SFX tag; an empty pool or an object without
        // PooledAudioSource drops the sound silently.
        var obj = ObjectPooler.Instance.SpawnFromPool(sfxPoolTag, position, Quaternion.identity);
        if (obj != null)
        {
            var pooledSource = obj.GetComponent<PooledAudioSource>();
            if (pooledSource != null)
            {
                float pitch = 1f + Random.Range(-pitchVar, pitchVar);
                float vol = SFXVolume * volumeMult;
                pooledSource.Play(clip, vol, pitch, true);
            }
        }
    }

    /// <summary>Устанавливает громкость музыки.</summary>
    public void SetMusicVolume(float volume)
    {
        MusicVolume = Mathf.Clamp01(volume);
        // During a fade the source volume is left alone so the tween is not overridden; the new
        // value is picked up by the next fade-in.
        if (!_isMusicFading)
        {
            musicSource.volume = MusicVolume;
        }

        if (SaveManager.Instance != null && SaveManager.Instance.Settings != null)
        {
            SaveManager.Instance.Settings.MusicVolume = MusicVolume;
            // Every change is written to disk at once, so calling this from a slider saves once
            // per change.
            SaveManager.Instance.SaveSettings();
        }
    }

    /// <summary>Устанавливает громкость звуковых эффектов.</summary>
    public void SetSFXVolume(float volume)
    {
        SFXVolume = Mathf.Clamp01(volume);
        uiSource.volume = SFXVolume;

        if (SaveManager.Instance != null && SaveManager.Instance.Settings != null)
        {
            SaveManager.Instance.Settings.SFXVolume = SFXVolume;
            SaveManager.Instance.SaveSettings();
        }
    }

    private void UpdateSourceVolumes()
    {
        musicSource.volume = MusicVolume;
        uiSource.volume = SFXVolume;
    }
}
