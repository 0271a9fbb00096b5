/*
 * Checks world objects in a booted scene: breakable crates and heavy obstacles, loot drops, pits,
 * the finish sequence, camera zoom and target, inventory counts and footsteps. Each object is made
 * with Make, configured through Set on its serialized fields, and only then enabled with Activate,
 * so every component starts with test values. Sounds are observed through the pooled SFX source
 * clone. Removal is checked after Frames because a broken object still exists for the rest of the
 * frame it breaks in.
 */
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using Xunit;

public class WorldTests : LevelTest
{
    /// <summary>
    /// Compares vectors by distance, 0.05 by default, and prints both vectors on failure.
    /// </summary>
    static void Near(Vector3 want, Vector3 got, float tol = 0.05f) => Assert.True((want - got).magnitude < tol, $"{want} != {got}");

    /// <summary>
    /// Returns null when no pooled effect source is present, so a null result means no sound was
    /// played.
    /// </summary>
    static AudioSource PlayingSfx() => Find<AudioSource>("SFXSource(Clone)");

    [Fact]
    public void CrateBreaksAfterItsHealthAndIsGoneAtFrameEnd()
    {
        Boot("Gameplay");
        var crate = Make("Crate", new Vector3(1, 0, 2)).AddComponent<DestructibleObject>();
        Set(crate, "health", 15f);
        Set(crate, "breakSound", Resources.Load<AudioClip>("CombatTheme"));
        int broken = 0;
        crate.OnDestroyed += () => broken++;
        Activate(crate);
        // 10 damage against 15 health leaves the crate standing and silent.
        crate.TakeDamage(10f);
        Assert.Equal(0, broken);
        Assert.Null(PlayingSfx());
        // The overload that takes a position and force counts the same way: the total of 20
        // reaches 15 and breaks the crate.
        crate.TakeDamage(10f, Vector3.zero, 5f);
        // A third hit after the break raises no second OnDestroyed.
        crate.TakeDamage(10f);
        Assert.Equal(1, broken);
        // The crate still exists until the frame ends.
        Assert.True(crate);
        Assert.Equal("CombatTheme", PlayingSfx().clip.name);
        // The break sound plays at the crate's position.
        Assert.Equal(new Vector3(1, 0, 2), PlayingSfx().transform.position);
        Frames();
        Assert.False(crate);
    }

    /// <summary>
    /// Builds the level with the given form and a 30-health boulder that carries a collider and an
    /// impulse source for the camera shake.
    /// </summary>
    HeavyObstacle Boulder(WeaponFormSO form)
    {
        BuildLevel(form);
        var rock = Make("Boulder", new Vector3(0, 0, 2));
        rock.AddComponent<BoxCollider>();
        rock.AddComponent<CinemachineImpulseSource>();
        var heavy = rock.AddComponent<HeavyObstacle>();
        Set(heavy, "health", 30f);
        return Activate(heavy);
    }

    [Fact]
    public void HeavyObstacleBreaksUnderAHeavyFormWithACameraShake()
    {
        var hammer = Form("Hammer", WeaponAnimationType.Smash, 2f);
        hammer.canBreakHeavyObjects = true;
        var heavy = Boulder(hammer);
        var shake = heavy.GetComponent<CinemachineImpulseSource>();
        // 20 damage against 30 health leaves the boulder whole and raises no impulse.
        heavy.TakeDamage(20f, Player.transform.position, 5f);
        Frames();
        Assert.True(heavy);
        Assert.Empty(shake.Impulses);
        // A second 20 brings the total to 40, which breaks the boulder with exactly one shake.
        heavy.TakeDamage(20f);
        Assert.Single(shake.Impulses);
        Frames();
        Assert.False(heavy);
    }

    [Fact]
    public void HeavyObstacleTurnsALightFormAwayWithAPopup()
    {
        var heavy = Boulder(Form("Sword", WeaponAnimationType.Swing));
        // Even 100 damage from the sword form does nothing beyond showing the popup.
        heavy.TakeDamage(100f);
        Frames();
        Assert.True(heavy);
        Assert.Empty(heavy.GetComponent<CinemachineImpulseSource>().Impulses);
        Assert.Equal("This weapon is too light...", Find<Transform>("Popup(Clone)").GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
    }

    /// <summary>
    /// Boots Gameplay and returns the HealthComponent of a 20-health barrel whose loot is a Potion
    /// object.
    /// </summary>
    static HealthComponent Barrel()
    {
        Boot("Gameplay");
        var loot = Make("Barrel", new Vector3(2, 0, 0)).AddComponent<LootComponent>();
        Set(loot.GetComponent<HealthComponent>(), "maxHealth", 20f);
        Set(loot, "itemPrefab", new GameObject("Potion"));
        return Activate(loot).GetComponent<HealthComponent>();
    }

    /// <summary>
    /// Instantiate names its copies with a (Clone) suffix, so root objects with that name are the
    /// drops.
    /// </summary>
    static GameObject[] Drops() => EngineLoop.Roots().Where(r => r.name == "Potion(Clone)").ToArray();

    [Fact]
    public void LootDropsItsItemAboveTheBodyOnDeath()
    {
        var health = Barrel();
        health.ApplyDamage(10f);
        Assert.Empty(Drops());
        health.ApplyDamage(10f);
        // The barrel at (2, 0, 0) drops the potion one unit higher, at (2, 1, 0).
        Assert.Equal(new Vector3(2, 1, 0), Assert.Single(Drops()).transform.position);
    }

    [Fact]
    public void LootDropsOnlyOnceEvenAfterTheBodyIsRevived()
    {
        var health = Barrel();
        health.ApplyDamage(20f);
        // Init revives the barrel before it is killed again, and the drop count must still stay at
        // one.
        health.Init();
        health.ApplyDamage(20f);
        Assert.Single(Drops());
    }

    [Fact]
    public void PitHurtsThePlayerAndPutsHimBackAtTheReturnPoint()
    {
        BuildLevel();
        GameObject pit = Make("Pit", new Vector3(3, 0, 0));
        pit.AddComponent<BoxCollider>().isTrigger = true;
        var trigger = pit.AddComponent<PitTrigger>();
        Set(trigger, "returnPoint", Make("Ledge", new Vector3(0, 0, -4)).transform);
        Set(trigger, "damageOnFall", 15f);
        Activate(trigger);
        Press("<Keyboard>/d");
        // Holding D for 0.6 s walks the player into the pit at x 3.
        Wait(0.6f);
        Release("<Keyboard>/d");
        // The player starts at 100 health and the fall costs 15.
        Assert.Equal(85f, Player.Stats.currentHealth);
        Assert.Equal(-4f, Player.transform.position.z, 3);
        // The return point sets z to -4; x may keep drifting after the teleport while D is still
        // held.
        Assert.InRange(Player.transform.position.x, 0.5f, 2f);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void FinishLocksThePlayerAndFadesToTheMenuAfterAnyCutscene(bool withTimeline)
    {
        BuildLevel();
        GameObject go = Make("Finish", new Vector3(2, 1, 0));
        go.AddComponent<BoxCollider>().isTrigger = true;
        var finish = go.AddComponent<FinishTrigger>();
        Set(finish, "fadeDuration", 1f);
        Set(finish, "waitInBlack", 1f);
        // With a timeline, the finish plays it as a cutscene before the fade.
        if (withTimeline) Set(finish, "finalTimeline", Activate(Make("Ending").AddComponent<PlayableDirector>()));
        Activate(finish);
        Press("<Keyboard>/d");
        int cutsceneFrames = 0;
        // Steps frames until the fade overlay appears, capped at 5 s of game time, and counts the
        // frames spent in the Cutscene state.
        while (Find<CanvasGroup>("FadeOverlay") == null && Time.time < 5f)
        {
            if (GameManager.Instance.CurrentState == GameState.Cutscene) cutsceneFrames++;
            Frames();
        }
        Assert.Equal(withTimeline, cutsceneFrames > 50);
        float x = Player.transform.position.x;
        Wait(0.2f);
        // Without a timeline the player stays locked even with D held.
        if (!withTimeline) Assert.Equal(x, Player.transform.position.x);
        var overlay = Find<CanvasGroup>("FadeOverlay");
        // The pause toggle does not stop the fade.
        GameManager.Instance.TogglePause();
        Wait(0.85f);
        // 0.2 s plus 0.85 s passes the 1 s fade, so the overlay is fully opaque, but waitInBlack
        // keeps the scene loaded for another second.
        Assert.Equal(1f, overlay.alpha);
        Assert.Equal("Gameplay", SceneManager.GetActiveScene().name);
        Wait(1f);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal(GameState.MainMenu, GameManager.Instance.CurrentState);
        // MainMenu loads without the overlay and shows its NewGameButton.
        Assert.True(Find<CanvasGroup>("FadeOverlay") == null && Find<UnityEngine.UI.Button>("NewGameButton") != null);
    }

    [Fact]
    public void ScrollZoomsWithinItsLimitsAndTheZoomHoldsWithoutScroll()
    {
        Boot("Gameplay");
        GameObject rig = Make("CM Camera");
        rig.AddComponent<CinemachineCamera>();
        var follow = rig.AddComponent<CinemachineFollow>();
        follow.FollowOffset = new Vector3(0, 8, -6);
        Activate(rig.AddComponent<CameraController>());
        Wait(1f);
        // The starting offset (0, 8, -6) has length 10 and stays unchanged while there is no
        // scroll.
        Near(new Vector3(0, 8, -6), follow.FollowOffset, 1e-3f);
        // Each pair is a scroll amount and the offset length expected after it: 120 gives 6, 1000
        // clamps at 5, and -1000 clamps at 15.
        foreach (var (scroll, length) in new[] { (120f, 6f), (1000f, 5f), (-1000f, 15f) })
        {
            InputSystem.QueueScroll(scroll);
            Wait(1.5f);
            // The offset stays on the (0, 0.8, -0.6) direction, and only its length changes.
            Near(new Vector3(0, 0.8f, -0.6f) * length, follow.FollowOffset, 1e-2f);
        }
    }

    [Fact]
    public void CameraTargetFollowsThePlayerLeaningTowardTheMouse()
    {
        BuildLevel();
        var target = Activate(Make("CameraTarget", new Vector3(9, 0, 9)).AddComponent<CameraTargetController>());
        InputSystem.QueuePointer(new Vector2(1920, 540));
        Wait(2f);
        // The target moves from (9, 0, 9) to three units to the right of the player while the
        // pointer is at (1920, 540).
        Near(Player.transform.position + new Vector3(3, 0, 0), target.transform.position);
        InputSystem.QueuePointer(new Vector2(5000, -5000));
        Press("<Keyboard>/d");
        Wait(1f);
        Release("<Keyboard>/d");
        Wait(2f);
        Assert.InRange(Player.transform.position.x, 4f, 6f);
        // A pointer far down and to the right leans the target by (3, 0, -3), so each axis is
        // capped at 3.
        Near(Player.transform.position + new Vector3(3, 0, -3), target.transform.position);
    }

    [Fact]
    public void InventoryHoldsCopiesAndRemovesOneAtATime()
    {
        Boot("Gameplay");
        var key = ScriptableObject.CreateInstance<InventoryItemSO>();
        key.itemId = "DungeonKey";
        var inventory = InventoryManager.Instance;
        Assert.False(inventory.HasItem("DungeonKey"));
        inventory.AddItem(key);
        // Adding the same item twice holds two copies, so one removal still leaves the item
        // present.
        inventory.AddItem(key);
        inventory.RemoveItem("DungeonKey");
        Assert.True(inventory.HasItem("DungeonKey"));
        inventory.RemoveItem("DungeonKey");
        Assert.False(inventory.HasItem("DungeonKey"));
    }

    [Fact]
    public void FootstepsSoundThroughTheSfxPoolOnlyWhileThePlayerMoves()
    {
        BuildLevel();
        var legs = Make("Legs", Vector3.zero, Player.transform).AddComponent<FootstepEmitter>();
        Set(legs, "stepSounds", new[] { Resources.Load<AudioClip>("BossTheme") });
        Activate(legs);
        Frames();
        legs.OnFootstep();
        // A player standing still gets no footstep sound.
        Assert.Null(PlayingSfx());
        Press("<Keyboard>/d");
        Frames(5);
        legs.OnFootstep();
        AudioSource sfx = PlayingSfx();
        Assert.True(sfx.isPlaying);
        Assert.Equal("BossTheme", sfx.clip.name);
        // Steps play the given clip at volume 0.4 from the player's position, where the Legs child
        // sits.
        Assert.Equal(0.4f, sfx.volume, 3);
        Assert.Equal(Player.transform.position, sfx.transform.position);
    }
}
