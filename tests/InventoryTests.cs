using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class InventoryTests : LevelTest
{
    private static InventoryItemSO Item(string name, ItemCategory category)
    {
        var item = ScriptableObject.CreateInstance<InventoryItemSO>();
        item.itemName = name;
        item.description = name + " description";
        item.category = category;
        return item;
    }

    [Fact]
    public void ScreenShowsStatsPreviewTooltipAndBootSlotsTakeOnlyBoots()
    {
        BuildLevel(Form("Sword", WeaponAnimationType.Swing));
        Tap("<Keyboard>/i");
        Assert.Equal("HP: 100\nSTR: 1\nSPD: 5", Text("Stats"));
        Assert.Equal(1, Find<Transform>("Anchor").childCount);

        InventoryUI.Instance.ShowTooltip(Item("Swift Boots", ItemCategory.Boots));
        Assert.Equal("Swift Boots description", Text("Description"));
        InventoryUI.Instance.ShowTooltip(null);
        Assert.Null(Find<Transform>("Tooltip"));

        GameObject dragged = Make("DraggedItem");
        dragged.AddComponent<CanvasGroup>();
        var itemUI = Activate(dragged.AddComponent<InventoryItemUI>());
        var drop = new PointerEventData(EventSystem.current) { pointerDrag = dragged };
        var slot = Find<InventorySlot>("LeftBootSlot");
        Player.Stats.baseMoveSpeed = 7f;
        itemUI.item = Item("Key", ItemCategory.Key);
        slot.OnDrop(drop);
        Assert.EndsWith("SPD: 5", Text("Stats"));
        itemUI.item = Item("Swift Boots", ItemCategory.Boots);
        slot.OnDrop(drop);
        Assert.EndsWith("SPD: 7", Text("Stats"));
    }
}
