/// <summary>
/// Boot comes first so that a fresh GameManager, whose state is the default value, sees MainMenu as a change.
/// </summary>
public enum GameState
{
    Boot,
    MainMenu,
    Gameplay,
    Paused,
    Inventory,
    LevelUp,
    Cutscene,
    GameOver,
    Victory
}
