using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class InteractionTests : LevelTest
{
    const string E = "<Keyboard>/e";

    static T Thing<T>(string name, float x, out TextMeshProUGUI prompt) where T : Component
    {
        GameObject go = Make(name, new Vector3(x, 0, 0));
        go.layer = 8;
        go.AddComponent<BoxCollider>().isTrigger = true;
        prompt = Make("Prompt", default, go.transform).AddComponent<TextMeshProUGUI>();
        Set(go.AddComponent<InteractableHighlighter>(), "promptLabel", prompt);
        return go.AddComponent<T>();
    }

    static Transform Part(string name, Component parent)
    {
        GameObject go = Make(name, default, parent.transform);
        go.SetActive(true);
        return go.transform;
    }

    static ItemPickup Key(float x, out TextMeshProUGUI prompt)
    {
        var item = ScriptableObject.CreateInstance<InventoryItemSO>();
        item.itemId = "DungeonKey";
        item.itemName = "Rusty Key";
        return Activate(Set(Thing<ItemPickup>("Key", x, out prompt), "itemData", item));
    }

    static LockedDoor Door(float x, out TextMeshProUGUI prompt, out Transform model)
    {
        var door = Thing<LockedDoor>("Door", x, out prompt);
        Set(door, "doorModel", model = Part("Model", door));
        return Activate(door);
    }

    static string[] Popups() => Find<RectTransform>("Popups").GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();

    static bool Shows(TextMeshProUGUI prompt, string text) => prompt.gameObject.activeInHierarchy && prompt.text == text;

    [Fact]
    public void TheNearestInteractableIsHighlightedAndEUsesIt()
    {
        var axe = Form("Axe", WeaponAnimationType.Smash);
        BuildLevel();
        var altar = Activate(Set(Thing<WeaponAbsorption>("Altar", 1f, out var altarPrompt), "weaponForm", axe));
        var key = Key(1.6f, out var keyPrompt);
        var gate = Make("Gate", new Vector3(0, 0, 5)).AddComponent<Gate>();
        Transform left = Part("Left", gate), right = Part("Right", gate);
        Set(Set(gate, "leftDoor", left), "rightDoor", right);
        Activate(gate);
        var lever = Thing<Lever>("Lever", 2.2f, out var leverPrompt);
        Activate(Set(Set(lever, "linkedGate", gate), "handleTransform", Part("Handle", lever)));
        Door(9f, out var doorPrompt, out var doorModel);
        Frames();
        Assert.True(Shows(altarPrompt, "E - Absorb Axe"));
        Assert.False(keyPrompt.gameObject.activeInHierarchy);

        Tap(E);
        Assert.Same(axe, Player.CurrentForm);
        Assert.Equal("Axe", Text("WeaponName"));
        Assert.True(altar == null);
        Assert.True(Shows(keyPrompt, "E - Pick up Rusty Key"));

        Tap(E);
        Assert.True(InventoryManager.Instance.HasItem("DungeonKey"));
        Assert.True(key == null);
        Assert.True(Shows(leverPrompt, "E - Pull Lever"));

        Tap(E);
        Assert.False(Shows(leverPrompt, "E - Pull Lever"));
        Press("<Keyboard>/d");
        Wait(1.4f);
        Release("<Keyboard>/d");
        Assert.Equal(new[] { "Picked up: Rusty Key", "The path is open..." }, Popups());
        Assert.False(leverPrompt.gameObject.activeInHierarchy);
        Assert.True(Shows(doorPrompt, "E - Open Door"));

        Tap(E);
        Wait(1.6f);
        Assert.True(left.localRotation == Quaternion.Euler(0, -90, 0) && right.localRotation == Quaternion.Euler(0, 90, 0));
        Assert.True(doorModel.localRotation == Quaternion.Euler(0, 90, 0));
        Assert.Equal("Door Opened", Popups().Last());
    }

    [Fact]
    public void ALockedDoorWithoutTheKeyStaysShut()
    {
        BuildLevel();
        Door(1.5f, out var prompt, out var model);
        Frames();
        Tap(E);
        Wait(1.6f);
        Assert.Equal(new[] { "Locked. Need a key." }, Popups());
        Assert.True(model.localRotation == Quaternion.identity);
        Assert.True(Shows(prompt, "E - Open Door"));
    }

    [Fact]
    public void EAfterAPickupDestroyedItselfDoesNothing()
    {
        BuildLevel();
        var key = Key(1.5f, out _);
        Frames();
        Tap(E);
        Tap(E);
        Frames();
        Assert.True(key == null);
        Assert.Equal(new[] { "Picked up: Rusty Key" }, Popups());
    }
}
