using UnityEngine;

/// <summary>
/// ScriptableObject for storing NPC dialogue data.
/// </summary>
public class DialogueDataSO : ScriptableObject
{
    /// <summary>
    /// Lines are stored in array order.
    /// </summary>
    public DialogueLine[] lines;
}
