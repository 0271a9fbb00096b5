/// <summary>
/// Names the UI screens; None, being first, is the default value.
/// </summary>
public enum UIScreenType
{
    None,
    MainMenu,
    HUD,
    Settings,
    PauseMenu,
    LevelUp,
    Inventory,
    GameOver,
    Victory,
    Loading
}
