/// <summary>
/// The menu camera's targets; MenuCameraHelper indexes its four-slot array with these values.
/// </summary>
public enum EMainMenuCameraPosition
{
    MainScreen = 0,
    Settings = 1,
    Loading = 2,
    Tutorial = 3
}
