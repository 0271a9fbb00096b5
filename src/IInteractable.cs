public interface IInteractable
{
    void Interact(PlayerController interactor);

    /// <summary>
    /// The text shown while the object is highlighted; empty when there is nothing left to do.
    /// </summary>
    string GetInteractionPrompt();
}
