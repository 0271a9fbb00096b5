using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class PlayerTests : LevelTest
{
    [Fact]
    public void WalksRelativeToTheCameraAtTheFormsSpeed()
    {
        var form = Form("Sword", WeaponAnimationType.Swing);
        form.moveSpeedMultiplier = 1.2f;
        BuildLevel(form);
        Vector3 start = Player.transform.position;
        Press("<Keyboard>/d");
        Wait(1f);
        Release("<Keyboard>/d");
        Vector3 moved = Player.transform.position - start;
        Assert.InRange(moved.x, 5f * 1.2f * 0.95f, 5f * 1.2f * 1.05f);
        Assert.InRange(moved.z, -0.01f, 0.01f);
        Assert.InRange(Player.transform.position.y, -0.01f, 0.01f);
    }

    [Fact]
    public void AimsAtTheMouseAndDashesOnlyWithStamina()
    {
        BuildLevel();
        Player.Stats.dashStaminaCost = 60f;
        InputSystem.QueuePointer(new Vector2(1920, 540));
        Wait(1f);
        Assert.InRange(Player.transform.forward.x, 0.99f, 1.01f);

        Tap("<Keyboard>/space");
        Wait(0.3f);
        Assert.InRange(Player.transform.position.x, 5.9f, 6.6f);
        Assert.InRange(Player.Stats.currentStamina, 40f, 50f);

        float x = Player.transform.position.x;
        Tap("<Keyboard>/space");
        Wait(0.3f);
        Assert.InRange(Player.transform.position.x, x - 0.01f, x + 0.01f);
    }

    [Fact]
    public void EachFormsAttackHurtsWhatIsInFront()
    {
        BuildLevel();
        InputSystem.QueuePointer(new Vector2(960, 900));
        Wait(0.5f);
        var bow = Form("Bow", WeaponAnimationType.Shoot);
        bow.projectileTag = "EnemyProjectile";
        var fist = Form("Fist", WeaponAnimationType.Swing);
        fist.modelPrefab = null;
        foreach (var form in new[] { Form("Sword", WeaponAnimationType.Swing), Form("Spear", WeaponAnimationType.Stab), Form("Hammer", WeaponAnimationType.Smash), bow, fist })
        {
            Player.ChangeForm(form);
            Frames();
            GameObject crate = Make("Crate", new Vector3(0, 0.5f, form == bow ? 6f : 1.5f));
            crate.AddComponent<BoxCollider>();
            var target = Activate(crate.AddComponent<DestructibleObject>());
            Tap("<Mouse>/leftButton");
            Wait(0.7f);
            Assert.True(target == null, form.formID);
        }
    }

    [Fact]
    public void KnockbackPushesAwayAndALockStopsWalking()
    {
        BuildLevel();
        Player.AddKnockback(new Vector3(-1, 0, 0), 10f);
        Wait(1.5f);
        Assert.InRange(Player.transform.position.x, 1.6f, 2.1f);

        Press("<Keyboard>/w");
        Player.LockMovement(true);
        Player.AddKnockback(Player.transform.position - Vector3.right, 10f);
        Vector3 at = Player.transform.position;
        Wait(0.5f);
        Assert.True(Player.transform.position == at);

        Player.LockMovement(false);
        Wait(0.5f);
        Assert.InRange(Player.transform.position.z - at.z, 2.3f, 2.7f);
        Assert.InRange(Player.transform.position.x - at.x, -0.01f, 0.01f);
    }

    [Fact]
    public void HitsWhileInvulnerableAreIgnoredAndDeathReloadsTheLevel()
    {
        BuildLevel();
        var body = Player.GetComponent<PlayerDamageHandler>();
        body.TakeDamage(30f, new Vector3(-1, 0, 0), 10f);
        body.TakeDamage(30f, new Vector3(-1, 0, 0), 10f);
        Wait(0.5f);
        Assert.Equal(70f, Player.Stats.currentHealth);
        Assert.Equal("70 / 100", Text("HealthText"));
        Assert.InRange(Player.transform.position.x, 1.5f, 2.1f);

        Wait(0.6f);
        body.TakeDamage(80f);
        Assert.NotNull(Find<Image>("Loading"));
        Wait(1.4f);
        Assert.True(Player != null);
        Wait(0.2f);
        Assert.True(Player == null && MainCamera == null);
        FillScene();
        Assert.Null(Find<Image>("Loading"));
        Assert.Equal("100 / 100", Text("HealthText"));
    }

    [Fact]
    public void ACheckpointRestoresThePlaceAndTheSavedForm()
    {
        Boot();
        var progress = SaveManager.Instance.Progress;
        progress.HasCheckpoint = true;
        progress.LastCheckpointPos = new Vector3(4, 0, 7);
        progress.CurrentWeaponFormID = "Axe";
        SaveManager.Instance.SaveProgress();
        EngineLoop.Reset();

        var sword = Form("Sword", WeaponAnimationType.Swing);
        var axe = Form("Axe", WeaponAnimationType.Smash);
        BuildLevel(sword, sword, axe);
        Assert.True((Player.transform.position - new Vector3(4, 0, 7)).magnitude < 0.01f);
        Assert.Same(axe, Player.CurrentForm);
        Assert.Equal("Axe", Text("WeaponName"));
        Assert.Equal("100 / 100", Text("HealthText"));
    }

    [Fact]
    public void SoulsBuyAffordableLevelsAndCloseReturnsToPlay()
    {
        BuildLevel();
        var progress = SaveManager.Instance.Progress;
        progress.SoulsCollected = 120;
        GameManager.Instance.SetState(GameState.LevelUp);
        Frames();
        Assert.Equal("Souls: 120", Text("Souls"));

        Click("UpgradeHealthButton");
        Assert.Equal(70, progress.SoulsCollected);
        Assert.Equal(120f, Player.Stats.currentHealth);
        Assert.False(Find<Button>("UpgradeHealthButton").interactable);
        Assert.True(Find<Button>("UpgradeStrengthButton").interactable);

        Click("UpgradeStrengthButton");
        Assert.Equal(20, progress.SoulsCollected);
        Assert.Equal(1.25f, Player.Stats.GetDamageMultiplier());
        Assert.False(Find<Button>("UpgradeStaminaButton").interactable);
        Assert.Equal("Souls: 20", Text("Souls"));

        Click("CloseButton");
        Assert.Equal(GameState.Gameplay, GameManager.Instance.CurrentState);
        Assert.Equal("120 / 120", Text("HealthText"));
    }
}
