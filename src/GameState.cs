/// <summary>
/// Boot comes first so that a fresh GameManager, whose state is the default value, sees Gameplay as a change
/// when it starts in the gameplay scene.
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
