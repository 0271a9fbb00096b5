using UnityEngine;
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
}
