/*
 * One serializable dialogue line: speaker name, portrait sprite and text.
 */
using System;
using UnityEngine;

[Serializable]
public class DialogueLine
{
    public string characterName;
    public Sprite characterPortrait;
    public string text;
}
