/*
 * Shows one tutorial hint at a time and hides it once the player performs the matching input.
 * ShowHint stores the expected TutorialAction, sets the translated text and fades the panel in.
 * While a hint is active and the game is in Gameplay, Update polls the keyboard or mouse for that
 * action each frame, then calls HideHint, which clears the flag and fades out.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.InputSystem;

public class TutorialUI : MonoBehaviour
{
    [SerializeField] private CanvasGroup tutorialPanel;
    [SerializeField] private TextMeshProUGUI tutorialText;

    private TutorialAction _currentAction;
    private bool _isActive;

    private void Start()
    {
        // Hide on start
        if (tutorialPanel != null)
        {
            tutorialPanel.alpha = 0f;
            // The panel starts invisible and click-through, and the fades change alpha only, so
            // blocksRaycasts stays false.
            tutorialPanel.blocksRaycasts = false;
        }
    }

    public void ShowHint(string message, TutorialAction action)
    {
        _currentAction = action;
        _isActive = true;
        tutorialText.text = LocalizationManager.GetTranslate(message);
        
        // Killing a running fade keeps a HideHint issued just before from fading this hint back
        // out.
        tutorialPanel.DOKill();
        tutorialPanel.DOFade(1f, 0.5f);
    }

    public void HideHint()
    {
        _isActive = false;
        tutorialPanel.DOKill();
        tutorialPanel.DOFade(0f, 0.5f);
    }

    private void Update()
    {
        // Input made in other states, such as a pause, does not dismiss the hint.
        if (!_isActive || GameManager.Instance.CurrentState != GameState.Gameplay) return;

        bool actionDone = false;

        switch (_currentAction)
        {
            case TutorialAction.Move:
                if (Keyboard.current != null)
                {
                    // Only W, A, S or D count for Move; arrow keys and gamepads are not checked.
                    actionDone = Keyboard.current.wKey.wasPressedThisFrame || 
                                 Keyboard.current.aKey.wasPressedThisFrame || 
                                 Keyboard.current.sKey.wasPressedThisFrame || 
                                 Keyboard.current.dKey.wasPressedThisFrame; 
                }
                break;

            case TutorialAction.Dash:
                if (Keyboard.current != null)
                {
                    actionDone = Keyboard.current.spaceKey.wasPressedThisFrame;
                }
                break;

            case TutorialAction.Interact:
                if (Keyboard.current != null)
                {
                    actionDone = Keyboard.current.eKey.wasPressedThisFrame;
                }
                break;

            case TutorialAction.Attack:
                if (Mouse.current != null)
                {
                    actionDone = Mouse.current.leftButton.wasPressedThisFrame;
                }
                break;

            case TutorialAction.SpecialAttack:
                if (Mouse.current != null)
                {
                    actionDone = Mouse.current.rightButton.wasPressedThisFrame;
                }
                break;
        }

        if (actionDone)
        {
            HideHint();
        }
    }
}
