/*
 * Wraps the generated InputActions asset and re-publishes its callbacks as plain C# events, so
 * gameplay scripts subscribe here rather than to action maps. Init must run before any Enable
 * method, since they use _inputActions; it rebuilds the asset, wires each action and starts in the
 * UI map. The Enable methods switch which of the Player and UserInterface maps is live. In the UI
 * map the inventory key changes game state directly.
 */
using UnityEngine;
using System;
using UnityEngine.InputSystem;

public class InputManager : Singleton<InputManager>
{
    private InputActions _inputActions;

    public event Action<Vector2> OnMove;
    public event Action OnJump;
    public event Action OnSprintStarted;
    public event Action OnSprintEnded;
    public event Action OnAttack;
    public event Action OnSpecialAttack;
    public event Action OnInteract;
    public event Action OnInventoryToggle;
    public event Action OnPause;

    public void Init()
    {
        // Disposing the previous instance lets Init run again without leaving the old bindings
        // wired.
        _inputActions?.Dispose();
        _inputActions = new InputActions();

        _inputActions.Player.Move.performed += ctx => OnMove?.Invoke(ctx.ReadValue<Vector2>());
        // Releasing the stick sends zero so listeners stop moving instead of keeping the last
        // vector.
        _inputActions.Player.Move.canceled += _ => OnMove?.Invoke(Vector2.zero);
        _inputActions.Player.Jump.performed += _ => OnJump?.Invoke();
        _inputActions.Player.Sprint.started += _ => OnSprintStarted?.Invoke();
        _inputActions.Player.Sprint.canceled += _ => OnSprintEnded?.Invoke();
        _inputActions.Player.Attack.performed += _ => OnAttack?.Invoke();
        _inputActions.Player.Interact.performed += _ => OnInteract?.Invoke();
        _inputActions.Player.Inventory.performed += _ => OnInventoryToggle?.Invoke();
        _inputActions.Player.Pause.performed += _ => GameManager.Instance.TogglePause();
        _inputActions.UserInterface.Pause.performed += _ => GameManager.Instance.TogglePause();
        // With the Player map off in the inventory, the UI map's key is the one that closes it.
        _inputActions.UserInterface.Inventory.performed += _ => ToggleInventory();

        EnableUIInput();
    }

    private void OnDestroy()
    {
        _inputActions?.Dispose();
    }

    public void EnableGameplayInput()
    {
        _inputActions.UserInterface.Disable();
        _inputActions.Player.Enable();
    }

    public void EnableUIInput()
    {
        _inputActions.Player.Disable();
        _inputActions.UserInterface.Enable();
    }

    public void EnableCutsceneInput()
    {
        _inputActions.Player.Disable();
        _inputActions.UserInterface.Disable();
        // With both maps off no cancel callback will arrive, so a zero move is sent by hand to
        // halt the player.
        OnMove?.Invoke(Vector2.zero);
    }

    private void ToggleInventory()
    {
        if (GameManager.Instance.CurrentState == GameState.Gameplay)
        {
            GameManager.Instance.SetState(GameState.Inventory);
        }
        else if (GameManager.Instance.CurrentState == GameState.Inventory)
        {
            GameManager.Instance.SetState(GameState.Gameplay);
        }
    }
}
