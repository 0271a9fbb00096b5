/// <summary>
/// Attack animation kinds; WeaponFormSO defaults to Swing, not the zero None.
/// </summary>
public enum WeaponAnimationType
{
    None,
    Shoot,
    Stab,
    Swing,
    Smash
}
