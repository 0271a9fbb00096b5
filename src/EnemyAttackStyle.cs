/// <summary>
/// How an enemy attacks: three melee kinds or a ranged shot.
/// </summary>
public enum EnemyAttackStyle
{
    MeleeStab,
    MeleeSwing,
    MeleeSmash,
    RangedShoot
}
