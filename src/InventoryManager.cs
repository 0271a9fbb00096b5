/*
 * Keeps collected items in a list; duplicates are allowed, lookups match by itemId, and RemoveItem
 * drops only the first matching entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class InventoryManager : Singleton<InventoryManager>
{
    private List<InventoryItemSO> _items = new List<InventoryItemSO>();

    public void AddItem(InventoryItemSO item)
    {
        _items.Add(item);
    }

    public bool HasItem(string itemId)
    {
        return _items.Exists(x => x.itemId == itemId);
    }
    
    public void RemoveItem(string itemId)
    {
        var item = _items.Find(x => x.itemId == itemId);
        if (item != null) _items.Remove(item);
    }
}
