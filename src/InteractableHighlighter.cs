using TMPro;
using UnityEngine;

/// <summary>
/// Shows the prompt of the IInteractable on the same object while the player is the nearest to it.
/// </summary>
public class InteractableHighlighter : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI promptLabel;

    private void Awake()
    {
        if (promptLabel) promptLabel.gameObject.SetActive(false);
    }

    public void Highlight()
    {
        IInteractable interactable = GetComponent<IInteractable>();
        if (promptLabel == null || interactable == null) return;

        promptLabel.text = interactable.GetInteractionPrompt();
        promptLabel.gameObject.SetActive(true);
    }

    public void Unhighlight()
    {
        if (promptLabel) promptLabel.gameObject.SetActive(false);
    }
}
