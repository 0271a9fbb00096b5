/*
 * A pickup that, on interaction, switches the player to its WeaponFormSO, replaces the current
 * tutorial hint with the attack hint, and destroys itself. Init sets the form and puts the object
 * on the Interactable layer.
 */
using UnityEngine;

public class WeaponAbsorption : MonoBehaviour, IInteractable
{
    [SerializeField] private WeaponFormSO weaponForm;

    [SerializeField] private string hintAfterPickup = "LMB - Attack to break boxes";

    public void Init(WeaponFormSO form)
    {
        weaponForm = form;
        gameObject.layer = LayerMask.NameToLayer("Interactable");
    }

    public void Interact(PlayerController interactor)
    {
        interactor.ChangeForm(weaponForm);
        
        // TRIGGER SECOND HINT
        if (UIManager.Instance.TutorialUI)
        {
            UIManager.Instance.TutorialUI.HideHint(); // Hide "E" hint
            UIManager.Instance.TutorialUI.ShowHint(hintAfterPickup, TutorialAction.Attack);
        }

        Destroy(gameObject);
    }

    public string GetInteractionPrompt() => $"E - Absorb {weaponForm.formName}";
}
