/*
 * A one-shot switch: the first Interact marks it activated, tweens the handle to activeRotation,
 * plays a sound when both AudioManager and the clip exist, and opens any linked gate with a popup.
 * Later calls return at once.
 */
using DG.Tweening;
using UnityEngine;

public class Lever : MonoBehaviour, IInteractable
{
    [SerializeField] private Gate linkedGate;
    [SerializeField] private Transform handleTransform;
    [SerializeField] private Vector3 activeRotation = new Vector3(-45, 0, 0);
    [SerializeField] private AudioClip switchSound;
    private bool _isActivated;

    public void Interact(PlayerController interactor)
    {
        if (_isActivated) return;
        
        _isActivated = true;
        handleTransform.DOLocalRotate(activeRotation, 0.5f).SetEase(Ease.OutBack);
        
        if (AudioManager.Instance != null && switchSound != null)
            AudioManager.Instance.PlaySFX(switchSound);
        if (linkedGate != null)
        {
            linkedGate.Open();
            UIManager.Instance.ShowPopup("The path is open...");
        }
    }

    /// <summary>
    /// Once pulled, the prompt is an empty string.
    /// </summary>
    public string GetInteractionPrompt() => _isActivated ? "" : "E - Pull Lever";
}
