/*
 * xUnit scenarios on LevelTest: each builds a level, spawns pooled enemies or a hand-built boss,
 * drives keys, mouse and simulated time, then checks positions, health, pool contents and boss bar
 * text. Random.InitState seeds fix the boss's and the wave spawner's random choices so exact hit
 * lists and counts can be asserted.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using Xunit;
using S = EnemyAttackStyle;

public class EnemyTests : LevelTest
{
    const string Fire = "<Mouse>/leftButton";

    /// <summary>
    /// Pooled EnemyBasic at pos, turned to look toward the origin, with attackStyle set through
    /// Set.
    /// </summary>
    static EnemyController Spawn(Vector3 pos, S style = S.MeleeStab)
    {
        var e = ObjectPooler.Instance.SpawnFromPool("EnemyBasic", pos, Quaternion.LookRotation(-pos)).GetComponent<EnemyController>();
        return Set(e, "attackStyle", style);
    }

    static EnemyController[] Enemies() => EngineLoop.Roots().SelectMany(r => r.GetComponentsInChildren<EnemyController>()).ToArray();

    // The player aims with the mouse ahead (+z).
    void Level(WeaponFormSO form = null)
    {
        BuildLevel(form ?? Form("Spear", WeaponAnimationType.Stab));
        InputSystem.QueuePointer(new Vector2(960, 900));
        Wait(0.5f);
    }

    [Fact]
    public void EnemyWaitsOutsideItsDetectionRadiusThenChasesThePlayer()
    {
        Level();
        var e = Spawn(new Vector3(0, 0, 14));
        Wait(1f);
        Assert.Equal(14f, e.transform.position.z, 3);
        Press("<Keyboard>/w");
        Wait(0.5f);
        Release("<Keyboard>/w");
        Wait(1f);
        // After half a second of walking forward and a second's wait, the enemy has come from z 14
        // to between 9 and 11, with its agent heading for the player's z.
        Assert.InRange(e.transform.position.z, 9f, 11f);
        Assert.Equal(Player.transform.position.z, e.GetComponent<NavMeshAgent>().destination.z, 3);
    }

    [Fact]
    public void EachMeleeStyleHitsThePlayerInReach()
    {
        Level();
        foreach (S style in new[] { S.MeleeStab, S.MeleeSwing, S.MeleeSmash })
        {
            float hp = Player.Stats.currentHealth;
            var e = Spawn(Player.transform.position + new Vector3(0, 0, 4), style);
            Wait(1.5f);
            Assert.Equal(hp - 10f, Player.Stats.currentHealth);
            // 30 damage matches a pooled enemy's 30 health, and 2 s outlasts the 1.5 s a dead
            // enemy stays before returning to the pool.
            e.TakeDamage(30f);
            Wait(2f);
        }
    }

    [Fact]
    public void RangedEnemyShootsAProjectileThatFliesAndHurtsThePlayer()
    {
        Level();
        Set(Spawn(new Vector3(0, 0, 8), S.RangedShoot), "stopDistance", 10f);
        Wait(0.5f);
        var shot = EngineLoop.Roots().SelectMany(r => r.GetComponentsInChildren<Projectile>()).Single();
        Assert.InRange(shot.transform.position.z, 3f, 7f);
        Assert.Equal(100f, Player.Stats.currentHealth);
        // 0.4 s later the shot has landed: the player is down 10 and the projectile is inactive.
        Wait(0.4f);
        Assert.Equal(90f, Player.Stats.currentHealth);
        Assert.False(shot.gameObject.activeSelf);
    }

    [Fact]
    public void KilledEnemyFallsAndReturnsToThePoolAfterOneAndAHalfSeconds()
    {
        Level(Form("Spear", WeaponAnimationType.Stab, 3f));
        var e = Spawn(new Vector3(0, 0, 1.8f));
        // With this form one tap takes the enemy from its 30 health to 0.
        Tap(Fire);
        Wait(0.2f);
        Assert.Equal(0f, e.GetComponent<HealthComponent>().CurrentHealth);
        Assert.False(e.GetComponent<Collider>().enabled);
        Assert.False(e.GetComponent<NavMeshAgent>().enabled);
        var orb = Find<SoulOrb>("SoulOrb(Clone)");
        // Walking forward for 0.6 s collects the dropped orb: 10 souls are saved and the orb is
        // back in the SoulOrb pool.
        Press("<Keyboard>/w");
        Wait(0.6f);
        Release("<Keyboard>/w");
        Assert.Equal(10, SaveManager.Instance.Progress.SoulsCollected);
        Assert.Contains(orb.gameObject, ObjectPooler.Instance.poolDictionary["SoulOrb"]);
        Assert.False(orb.gameObject.activeSelf);
        // From the tap, 0.2 + 0.6 + 0.6 = 1.4 s finds the body active and 0.2 s more finds it
        // gone, bracketing the 1.5 s delay.
        Wait(0.6f);
        Assert.True(e.gameObject.activeSelf);
        Wait(0.2f);
        Assert.False(e.gameObject.activeSelf);
        // The returned enemy comes back on the fifth spawn, reset to 30 health with its collider
        // on.
        var next = Enumerable.Range(0, 5).Select(_ => Spawn(new Vector3(0, 0, 20))).ToArray()[4];
        Assert.Same(e, next);
        Assert.Equal(30f, e.GetComponent<HealthComponent>().CurrentHealth);
        Assert.True(e.GetComponent<Collider>().enabled);
    }

    /// <summary>
    /// Hand-built boss: 600 health, a capsule centred one unit up, a Model child with a WeaponPivot
    /// at Vector3.up, and an optional reward prefab.
    /// </summary>
    static BossController Boss(Vector3 pos, GameObject reward = null)
    {
        GameObject go = Make("Boss", pos);
        go.AddComponent<CapsuleCollider>().center = Vector3.up;
        Set(go.AddComponent<HealthComponent>(), "maxHealth", 600f);
        Transform model = Make("Model", default, go.transform).transform, pivot = Make("WeaponPivot", Vector3.up, model).transform;
        model.gameObject.SetActive(true);
        pivot.gameObject.SetActive(true);
        var boss = go.AddComponent<BossController>();
        Set(boss, "modelHolder", model);
        Set(boss, "weaponPivot", pivot);
        Set(boss, "hammerPickupPrefab", reward);
        return Activate(boss);
    }

    static string Popup() => Find<Transform>("Popup(Clone)").GetComponentInChildren<TMPro.TextMeshProUGUI>().text;

    /// <summary>
    /// Records each change as the drop from the previous health, so a heal would show as a negative
    /// entry.
    /// </summary>
    List<float> Hits()
    {
        var hits = new List<float>();
        float last = Player.Stats.currentHealth;
        Player.Stats.OnHealthChanged += (hp, _) => { hits.Add(last - hp); last = hp; };
        return hits;
    }

    [Fact]
    public void BossFightShowsTheTranslatedBarAndBothAttacksHurtThePlayer()
    {
        Level();
        Object.FindFirstObjectByType<LocalizationManager>().SetLanguage(1);
        Random.InitState(4);
        var boss = Boss(new Vector3(0, 0, 8));
        var hits = Hits();
        boss.StartFight(Player.transform);
        Frames();
        Assert.NotNull(Find<BossHealthUI>("BossHealth"));
        Assert.Equal("Великий Молот", Text("BossName"));
        Assert.Equal("600 / 600", Text("HealthNumbers"));
        Wait(11f);
        // Over 11 s with seed 4 the hits are only 15 and 30; Distinct keeps first-seen order, so
        // the first is 15.
        Assert.Equal(new[] { 15f, 30f }, hits.Distinct());

        UIManager.Instance.BossHealthUI.Hide();
        Wait(0.5f);
        boss.StartFight(Player.transform);
        Wait(1f);
        Assert.Equal(1f, Find<CanvasGroup>("BossHealth").alpha);
    }

    [Fact]
    public void BossDamageUpdatesTheBarAndDeathHidesItAndDropsTheHammer()
    {
        Level(Form("Spear", WeaponAnimationType.Stab, 30f));
        var hammer = new GameObject("HammerPickup");
        var boss = Boss(new Vector3(0, 0, 2.5f), hammer);
        boss.StartFight(Player.transform);
        Tap(Fire);
        Wait(0.6f);
        // One tap of the 30 form halves 600: the text reads 300 / 600 and the slider holds the raw
        // 300.
        Assert.Equal("300 / 600", Text("HealthNumbers"));
        Assert.Equal(300f, Find<BossHealthUI>("BossHealth").GetComponentInChildren<UnityEngine.UI.Slider>().value);
        Tap(Fire);
        Wait(0.2f);
        Vector3 at = boss.transform.position;
        Assert.Equal(0f, boss.GetComponent<HealthComponent>().CurrentHealth);
        Assert.False(boss.GetComponent<Collider>().enabled);
        // The reward is cloned one unit above the dead boss, which stays where it died.
        Assert.Equal(at + Vector3.up, Find<Transform>("HammerPickup(Clone)").position);
        Wait(1.1f);
        Assert.Null(Find<BossHealthUI>("BossHealth"));
        Assert.Equal(at, boss.transform.position);
    }

    [Fact]
    public void WavesSpawnThreePlusTwoPerWaveEnemiesAtTheSpawnPoints()
    {
        Level();
        Random.InitState(1);
        var points = new[] { new Vector3(30, 0, 0), new Vector3(0, 0, 30) };
        var waves = Make("Waves").AddComponent<WaveManager>();
        Set(waves, "spawnPoints", points.Select(p => Activate(Make("Spawn", p).transform)).ToArray());
        Activate(waves);
        Frames();
        Assert.Equal("Wave 1 Started!", Popup());
        Wait(2.5f);
        Assert.Equal(5, Enemies().Length);
        Assert.All(Enemies(), e => Assert.Contains(points, p => Vector3.Distance(p, e.transform.position) < 0.01f));
        Wait(10.2f);
        Assert.Equal("Wave 2 Started!", Popup());
        Wait(3.3f);
        // Wave 1 has 3 + 2 = 5 enemies and wave 2 adds 3 + 2 × 2 = 7, so with none killed the
        // count reaches 12.
        Assert.Equal(12, Enemies().Length);
    }

    [Fact]
    public void OnlyKnockbackAboveEightInterruptsAnEnemyAttack()
    {
        foreach (var (force, hurt) in new[] { (8f, true), (9f, false) })
        {
            EngineLoop.Reset();
            var form = Form("Spear", WeaponAnimationType.Stab);
            form.knockbackForce = force;
            Level(form);
            var e = Spawn(new Vector3(0, 0, 1.8f));
            Frames();
            Tap(Fire);
            Wait(0.5f);
            // Both forces push the enemy from z 1.8 to between 2.2 and 3, but only 9 spares the
            // player its 10-point hit.
            Assert.InRange(e.transform.position.z, 2.2f, 3f);
            Assert.Equal(hurt ? 90f : 100f, Player.Stats.currentHealth);
        }
    }

    [Fact]
    public void BossTiresAfterItsAttacksStandsStillThenAttacksAgain()
    {
        Level();
        Random.InitState(1);
        var boss = Set(Set(Boss(new Vector3(0, 0, 8)), "attacksBeforeTired", 2), "tiredDuration", 3f);
        var hits = Hits();
        boss.StartFight(Player.transform);
        Wait(10f);
        Assert.Equal(new[] { 30f, 30f }, hits);
        Vector3 at = boss.transform.position;
        Press("<Keyboard>/d");
        Wait(1f);
        Release("<Keyboard>/d");
        Wait(1.5f);
        // With 2 attacks and a 3 s rest, 10 s brings two 30-point hits; the tired boss then stays
        // put and does not hit again until 3.5 s later.
        Assert.Equal(at, boss.transform.position);
        Assert.Equal(2, hits.Count);
        Wait(3.5f);
        Assert.NotEqual(at, boss.transform.position);
        Assert.Equal(3, hits.Count);
    }
}
