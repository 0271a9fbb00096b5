/*
 * Exercises saving and loading, object pooling, game-state switching and health and stamina rules.
 * The restart tests save, call EngineLoop.Reset, then Boot again, so every value asserted
 * afterwards has to be rebuilt from the files written under DataPath. Boot comes from the GameTest
 * base and takes an optional scene name; the pool and PersistentObject tests boot "Gameplay". The
 * health and stamina tests build their components directly and never boot.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class SaveAndPoolTests : GameTest
{
    [Fact]
    public void ProgressAndSettingsSurviveARestart()
    {
        Boot();
        var save = SaveManager.Instance;
        save.Progress.SoulsCollected = 42;
        save.Progress.HasCheckpoint = true;
        save.Progress.LastCheckpointPos = new Vector3(1, 2, 3);
        save.Progress.UnlockedForms.Add("Hammer");
        save.Settings.MusicVolume = 0.25f;
        save.Settings.LanguageID = 1;
        // Progress and settings are saved by separate calls, so each call must run before the
        // reset for its values to be checked after it.
        save.SaveProgress();
        save.SaveSettings();

        // Reset followed by Boot acts as a restart; the instance is fetched again afterwards
        // because the earlier reference belongs to the previous run.
        EngineLoop.Reset();
        Boot();

        save = SaveManager.Instance;
        Assert.True(save.HasSaveOnDisk());
        Assert.Equal(42, save.Progress.SoulsCollected);
        Assert.Equal(new Vector3(1, 2, 3), save.Progress.LastCheckpointPos);
        // BaseSword is expected ahead of Hammer even though only Hammer was added, so a fresh
        // progress record starts with BaseSword unlocked.
        Assert.Equal(new[] { "BaseSword", "Hammer" }, save.Progress.UnlockedForms);
        Assert.Equal(0.25f, save.Settings.MusicVolume);
        // The language is checked through LocalizationManager, so loading settings must also apply
        // LanguageID 1 as the selected language.
        Assert.Equal(1, LocalizationManager.SelectedLanguage);
    }

    [Fact]
    public void CorruptFilesGiveDefaultsAndDeleteStartsAfresh()
    {
        Directory.CreateDirectory(DataPath);
        // Both files are written before Boot so that loading meets malformed JSON; the PlayerPrefs
        // file is a valid outer object whose AppSettings_v1 value is itself broken JSON.
        File.WriteAllText(Path.Combine(DataPath, "savegame.json"), "{ not json");
        File.WriteAllText(Path.Combine(DataPath, "PlayerPrefs.json"), "{\"AppSettings_v1\":\"{oops\"}");
        Boot();

        var save = SaveManager.Instance;
        // After both loads fail the defaults are expected: no souls, only BaseSword, and music
        // volume 1.
        Assert.Equal(0, save.Progress.SoulsCollected);
        Assert.Equal(new[] { "BaseSword" }, save.Progress.UnlockedForms);
        Assert.Equal(1f, save.Settings.MusicVolume);

        // DeleteProgress has to remove the file on disk and not just the values in memory for
        // HasSaveOnDisk to turn false.
        save.DeleteProgress();
        Assert.False(save.HasSaveOnDisk());
    }

    [Fact]
    public void PersistentObjectRecordsItsIdOnceAndReplaysItNextTime()
    {
        Boot("Gameplay");
        var lever = new GameObject("Lever").AddComponent<PersistentObject>();
        Set(lever, "objectID", "Gate_Boss_Entry");
        // Calling SaveActivation a second time must still leave a single entry, so the ID list
        // holds no duplicates.
        lever.SaveActivation();
        lever.SaveActivation();
        Assert.Equal(new[] { "Gate_Boss_Entry" }, SaveManager.Instance.Progress.PersistentObjectIDs);

        EngineLoop.Reset();
        Boot("Gameplay");
        int replayed = 0;
        var again = new GameObject("Lever").AddComponent<PersistentObject>();
        Set(again, "objectID", "Gate_Boss_Entry");
        ((UnityEvent)Get(again, "OnAlreadyActivated")).AddListener(() => replayed++);
        Frames();
        Assert.Equal(1, replayed);
    }

    [Fact]
    public void PoolSpawnsAtThePoseRunsOnObjectSpawnAndReusesReturns()
    {
        Boot("Gameplay");
        var pooler = ObjectPooler.Instance;
        GameObject enemy = pooler.SpawnFromPool("EnemyBasic", new Vector3(3, 0, 4), Quaternion.Euler(0, 90, 0));
        Assert.True(enemy.activeSelf);
        Assert.Equal(new Vector3(3, 0, 4), enemy.transform.position);
        Assert.Equal(Quaternion.Euler(0, 90, 0), enemy.transform.rotation);

        var health = enemy.GetComponent<HealthComponent>();
        health.ApplyDamage(10);
        pooler.ReturnToPool(enemy, "EnemyBasic");
        Assert.False(enemy.activeSelf);

        // Five were made up front, so the returned one comes back after the other four; OnObjectSpawn refills it.
        GameObject[] next = Enumerable.Range(0, 5).Select(_ => pooler.SpawnFromPool("EnemyBasic", Vector3.zero, Quaternion.identity)).ToArray();
        Assert.Same(enemy, next[4]);
        // The health reference was taken before the return, so this reads the component on the
        // reused object.
        Assert.Equal(30f, health.CurrentHealth);
        // An unknown tag gives null instead of throwing.
        Assert.Null(pooler.SpawnFromPool("Nope", Vector3.zero, Quaternion.identity));
    }

    [Fact]
    public void AnEmptyPoolExpandsOrRefuses()
    {
        Boot("Gameplay");
        var pooler = ObjectPooler.Instance;
        // Eleven distinct, non-null objects show the EnemyProjectile pool grows when it runs empty
        // instead of handing out an active object twice.
        var spawned = Enumerable.Range(0, 11).Select(_ => pooler.SpawnFromPool("EnemyProjectile", Vector3.zero, Quaternion.identity)).ToList();
        Assert.Equal(11, spawned.Distinct().Count(o => o != null));

        // Expansion is switched off for SFX through the public pools list; ten successes and then
        // a null show that exactly ten SFX objects are available.
        pooler.pools.First(p => p.tag == "SFX").shouldExpand = false;
        for (int i = 0; i < 10; i++) Assert.NotNull(pooler.SpawnFromPool("SFX", Vector3.zero, Quaternion.identity));
        Assert.Null(pooler.SpawnFromPool("SFX", Vector3.zero, Quaternion.identity));
    }

    [Fact]
    public void SetStateSwitchesTimeAndInputAndIgnoresRepeats()
    {
        Boot();
        var game = GameManager.Instance;
        int changes = 0, moves = 0;
        // Both handlers are attached after Boot, so any state changes made during start-up are not
        // counted.
        game.OnStateChanged += _ => changes++;
        InputManager.Instance.OnMove += _ => moves++;

        game.SetState(GameState.Gameplay);
        // Setting the state it is already in raises no event.
        game.SetState(GameState.Gameplay);
        Assert.Equal(1, changes);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Press("<Keyboard>/w");
        Assert.Equal(1, moves);

        game.TogglePause();
        Assert.Equal(GameState.Paused, game.CurrentState);
        // Pausing sets timeScale to 0.
        Assert.Equal(0f, Time.timeScale);
        Release("<Keyboard>/w");
        Press("<Keyboard>/d");
        Assert.Equal(2, moves); // the cancel when the map went off, nothing while paused

        game.SetState(GameState.Inventory);
        // TogglePause does not turn Inventory into Paused.
        game.TogglePause();
        Assert.Equal(GameState.Inventory, game.CurrentState);

        game.SetState(GameState.GameOver);
        // GameOver runs time at half speed, and MainMenu restores it to full speed.
        Assert.Equal(0.5f, Time.timeScale);
        game.SetState(GameState.MainMenu);
        game.SetState(GameState.MainMenu);
        Assert.Equal(6, changes);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void HealthAndStatsClampAtZeroAndDieOnce()
    {
        var health = new GameObject("Crate").AddComponent<HealthComponent>();
        int deaths = 0;
        health.OnDeath += () => deaths++;
        // 150 damage clamps health at 0, and the second hit raises no further OnDeath.
        health.ApplyDamage(150);
        health.ApplyDamage(10);
        Assert.Equal(0f, health.CurrentHealth);
        Assert.Equal(1, deaths);

        var stats = new PlayerStats();
        stats.Init();
        stats.OnDeath += () => deaths++;
        // PlayerStats keeps the same rule, so the shared death counter goes only from 1 to 2.
        stats.TakeDamage(500);
        stats.TakeDamage(5);
        Assert.Equal(0f, stats.currentHealth);
        Assert.Equal(2, deaths);
    }

    [Fact]
    public void StaminaIsSpentWholeAndRegeneratesUpToItsMaximum()
    {
        var stats = new PlayerStats { staminaLevel = 1 };
        stats.Init();
        // At staminaLevel 1 the maximum is 120.
        Assert.Equal(120f, stats.GetMaxStamina());
        Assert.True(stats.TryConsumeStamina(100));
        // Spending is all or nothing: 100 of 120 leaves 20, so a request for 25 fails and takes
        // nothing.
        Assert.False(stats.TryConsumeStamina(25));
        Assert.Equal(20f, stats.currentStamina);

        EngineLoop.Frame(0.5f);
        stats.UpdateLogic();
        // One 0.5 s frame raises stamina from 20 to 30, which is a regeneration of 20 per second.
        Assert.Equal(30f, stats.currentStamina);
        for (int i = 0; i < 20; i++) { EngineLoop.Frame(0.5f); stats.UpdateLogic(); }
        // Twenty more half-second frames would add 200, but stamina stops at the 120 maximum.
        Assert.Equal(120f, stats.currentStamina);

        // Upgrade cost rises by 50 per level: 50, 100 and 150 for levels 0, 1 and 2.
        Assert.Equal(new[] { 50, 100, 150 }, new[] { stats.GetUpgradeCost(0), stats.GetUpgradeCost(1), stats.GetUpgradeCost(2) });
        stats.strengthLevel = 2;
        // Strength level 2 gives a damage multiplier of 1.5.
        Assert.Equal(1.5f, stats.GetDamageMultiplier());
    }
}
