/*
 * Data asset describing one inventory item, its display fields and its stat bonuses.
 */
using UnityEngine;

public class InventoryItemSO : ScriptableObject
{
    public string itemId;
    public string itemName;
    public string description;
    public Sprite icon;
    public ItemCategory category;
    
    public float moveSpeedBonus;
    public float dashDistanceBonus;
}
