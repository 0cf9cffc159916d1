/// <summary>
/// The main menu's screens in the order of NewMainMenuManager's screen array; None is no screen.
/// </summary>
public enum EMainMenuShownScreen
{
    None = -1,
    MainMenu = 0,
    Endless = 1,
    Versus = 2,
    Training = 3,
    Profile = 4,
    Shop = 5,
    Tutorial = 6,
    Settings = 7
}
