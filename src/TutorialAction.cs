/// <summary>
/// The input that hides a tutorial hint.
/// </summary>
public enum TutorialAction
{
    Move,
    Dash,
    Interact,
    Attack,
    SpecialAttack
}
