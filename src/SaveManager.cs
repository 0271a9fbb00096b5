/*
 * Persists settings and game progress: settings go as JSON to PlayerPrefs under a fixed key,
 * progress as indented JSON to a file in the persistent data folder. Init must run first, as it
 * sets the file path and loads both. Load failures fall back to default objects, so Settings and
 * Progress are set afterwards. Both are saved again when the application quits.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SettingsData
{
    public float MusicVolume = 1f;
    public float SFXVolume = 1f;
    public int LanguageID = 0;
}

[Serializable]
public class GameProgressData
{
    public int HighScore = 0;
    public bool IsTutorialCompleted = false;
    /// <summary>
    /// New progress starts with the base sword form unlocked.
    /// </summary>
    public List<string> UnlockedForms = new List<string> { "BaseSword" };
    public int SoulsCollected = 0;
    public bool HasCheckpoint = false;
    public Vector3 LastCheckpointPos;

    public string CurrentWeaponFormID = ""; 
    public List<string> PersistentObjectIDs = new List<string>();
}

public class SaveManager : Singleton<SaveManager>
{
    private const string SETTINGS_KEY = "AppSettings_v1";
    private string _progressFilePath;

    public SettingsData Settings { get; private set; }
    public GameProgressData Progress { get; private set; }

    public void Init()
    {
        _progressFilePath = Path.Combine(Application.persistentDataPath, "savegame.json");
        LoadSettings();
        LoadProgress();
    }

    public bool HasSaveOnDisk()
    {
        return File.Exists(_progressFilePath);
    }

    public void SaveSettings()
    {
        if (Settings == null)
        {
            Settings = new SettingsData();
        }

        string json = JsonUtility.ToJson(Settings);
        PlayerPrefs.SetString(SETTINGS_KEY, json);
        PlayerPrefs.Save();
    }

    public void LoadSettings()
    {
        if (PlayerPrefs.HasKey(SETTINGS_KEY))
        {
            try
            {
                string json = PlayerPrefs.GetString(SETTINGS_KEY);
                // A parse failure falls back to defaults instead of leaving the previous Settings
                // in place.
                Settings = JsonUtility.FromJson<SettingsData>(json);
            }
            catch
            {
                Settings = new SettingsData();
            }
        }
        else
        {
            Settings = new SettingsData();
        }
    }

    public void SaveProgress()
    {
        // Saving before any load writes a default progress object.
        if (Progress == null)
        {
            Progress = new GameProgressData();
        }

        string json = JsonUtility.ToJson(Progress, true);
        try
        {
            // A write error is logged rather than thrown, so callers and the quit path continue,
            // and the in-memory Progress is unchanged.
            File.WriteAllText(_progressFilePath, json);
        }
        catch (Exception ex)
        {
            Debug.LogError($"Could not save progress: {ex.Message}");
        }
    }

    public void LoadProgress()
    {
        if (File.Exists(_progressFilePath))
        {
            try
            {
                string json = File.ReadAllText(_progressFilePath);
                Progress = JsonUtility.FromJson<GameProgressData>(json);
            }
            catch
            {
                Progress = new GameProgressData();
            }
        }
        else
        {
            Progress = new GameProgressData();
        }
    }

    public void DeleteProgress()
    {
        if (File.Exists(_progressFilePath))
        {
            File.Delete(_progressFilePath);
        }
        // Resetting in memory too keeps a later SaveProgress from writing the deleted data back.
        Progress = new GameProgressData();
    }

    private void OnApplicationQuit()
    {
        SaveSettings();
        SaveProgress();
    }
}
