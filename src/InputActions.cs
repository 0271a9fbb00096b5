using System;
using UnityEngine.InputSystem;

/// <summary>
/// The wrapper Unity generates from the input actions asset: a Player map for gameplay and a UserInterface map
/// for menus, each enabled and disabled as a whole.
/// </summary>
public class InputActions : IDisposable
{
    private readonly InputActionMap _player = new InputActionMap("Player");
    private readonly InputActionMap _userInterface = new InputActionMap("UserInterface");

    private readonly InputAction _playerMove;
    private readonly InputAction _playerJump;
    private readonly InputAction _playerSprint;
    private readonly InputAction _playerAttack;
    private readonly InputAction _playerInteract;
    private readonly InputAction _playerInventory;
    private readonly InputAction _playerPause;
    private readonly InputAction _userInterfacePause;
    private readonly InputAction _userInterfaceInventory;

    public InputActions()
    {
        // A Value action, so performed fires again on every change of direction, not only on the
        // first key press.
        _playerMove = _player.AddAction("Move", InputActionType.Value);
        // Holding W and D gives up plus right, which the default 2D vector mode normalizes to
        // about (0.71, 0.71).
        _playerMove.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w")
            .With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a")
            .With("Right", "<Keyboard>/d");
        _playerJump = _player.AddAction("Jump");
        _playerSprint = _player.AddAction("Sprint", binding: "<Keyboard>/space");
        _playerAttack = _player.AddAction("Attack", binding: "<Mouse>/leftButton");
        _playerInteract = _player.AddAction("Interact", binding: "<Keyboard>/e");
        _playerInventory = _player.AddAction("Inventory", binding: "<Keyboard>/i");
        _playerPause = _player.AddAction("Pause", binding: "<Keyboard>/escape");

        _userInterfacePause = _userInterface.AddAction("Pause", binding: "<Keyboard>/escape");
        _userInterfaceInventory = _userInterface.AddAction("Inventory", binding: "<Keyboard>/i");
    }

    /// <summary>
    /// Each read builds a new struct holding only a reference to this wrapper, so all copies act on
    /// the same maps.
    /// </summary>
    public PlayerActions Player => new PlayerActions(this);
    public UserInterfaceActions UserInterface => new UserInterfaceActions(this);

    public void Dispose()
    {
        _player.Dispose();
        _userInterface.Dispose();
    }

    /// <summary>
    /// Read-only view of the Player map; Enable and Disable act on the whole map, never on a single
    /// action.
    /// </summary>
    public struct PlayerActions
    {
        private readonly InputActions _wrapper;
        public PlayerActions(InputActions wrapper) { _wrapper = wrapper; }
        public InputAction Move => _wrapper._playerMove;
        public InputAction Jump => _wrapper._playerJump;
        public InputAction Sprint => _wrapper._playerSprint;
        public InputAction Attack => _wrapper._playerAttack;
        public InputAction Interact => _wrapper._playerInteract;
        public InputAction Inventory => _wrapper._playerInventory;
        public InputAction Pause => _wrapper._playerPause;
        public void Enable() => _wrapper._player.Enable();
        public void Disable() => _wrapper._player.Disable();
    }

    /// <summary>
    /// These actions are separate objects from the Player ones, so a handler on Player.Pause does
    /// not hear UserInterface.Pause.
    /// </summary>
    public struct UserInterfaceActions
    {
        private readonly InputActions _wrapper;
        public UserInterfaceActions(InputActions wrapper) { _wrapper = wrapper; }
        public InputAction Pause => _wrapper._userInterfacePause;
        public InputAction Inventory => _wrapper._userInterfaceInventory;
        public void Enable() => _wrapper._userInterface.Enable();
        public void Disable() => _wrapper._userInterface.Disable();
    }
}
