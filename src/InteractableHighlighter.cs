using TMPro;
using UnityEngine;

/// <summary>
/// Shows the prompt of the IInteractable on the same object while the player is the nearest to it.
/// </summary>
public class InteractableHighlighter : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI promptLabel;

    private bool _isHighlighted;

    private void Awake()
    {
        if (promptLabel) promptLabel.gameObject.SetActive(false);
    }

    // The prompt can change while the player stands here, as when a lever is pulled.
    private void Update()
    {
        if (_isHighlighted) Highlight();
    }

    public void Highlight()
    {
        _isHighlighted = true;
        IInteractable interactable = GetComponent<IInteractable>();
        if (promptLabel == null || interactable == null) return;

        promptLabel.text = interactable.GetInteractionPrompt();
        promptLabel.gameObject.SetActive(true);
    }

    public void Unhighlight()
    {
        _isHighlighted = false;
        if (promptLabel) promptLabel.gameObject.SetActive(false);
    }
}
