/*
 * Plays a DialogueDataSO line by line with a typewriter effect, then hides itself and invokes the
 * stored callback. StartDialogue resets the index and shows the first line. Each later
 * DisplayNextLine call either finishes the line still being typed or starts the next one, and once
 * the index passes the last line it ends the dialogue.
 */
using System;
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class DialogueUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI dialogueText;
    [SerializeField] private Image portraitImage;
    [SerializeField] private float typingSpeed = 0.05f;

    private DialogueDataSO _currentData;
    private int _currentIndex;
    private bool _isTyping;
    private Action _onComplete;

    public void StartDialogue(DialogueDataSO data, Action onComplete)
    {
        gameObject.SetActive(true);
        _currentData = data;
        _onComplete = onComplete;
        _currentIndex = 0;
        // A line of an earlier dialogue may still be typing.
        _isTyping = false;
        DisplayNextLine();
    }

    public void DisplayNextLine()
    {
        if (_isTyping)
        {
            CompleteLine();
            return;
        }

        // With an empty lines array the first call ends the dialogue at once, so onComplete fires
        // straight from StartDialogue.
        if (_currentIndex >= _currentData.lines.Length)
        {
            EndDialogue();
            return;
        }

        StopAllCoroutines();
        StartCoroutine(TypeLine(_currentData.lines[_currentIndex]));
        // After this the index points one past the line on screen, which is why CompleteLine reads
        // lines[_currentIndex - 1].
        _currentIndex++;
    }

    private IEnumerator TypeLine(DialogueLine line)
    {
        _isTyping = true;
        nameText.text = line.characterName;
        portraitImage.sprite = line.characterPortrait;
        dialogueText.text = "";

        foreach (char letter in line.text)
        {
            dialogueText.text += letter;
            yield return new WaitForSeconds(typingSpeed);
        }
        _isTyping = false;
    }

    private void CompleteLine()
    {
        StopAllCoroutines();
        // Stops the typing coroutine and shows the whole text, so the next call advances instead
        // of finishing again.
        dialogueText.text = _currentData.lines[_currentIndex - 1].text;
        _isTyping = false;
    }

    private void EndDialogue()
    {
        gameObject.SetActive(false);
        _onComplete?.Invoke();
    }
}
