using UnityEngine.InputSystem;

/// <summary>
/// The player's input actions, as the Input System generates them from the actions asset: the map
/// Player_InGame with the one button, the death screen's reset and escape.
/// </summary>
public class Player_InputAction
{
    public InGameActions Player_InGame { get; }

    public Player_InputAction()
    {
        var map = new InputActionMap("Player_InGame");
        AddOneButtonAction(map, "OneBtn");
        AddOneButtonAction(map, "DeathScreenReset");
        map.AddAction("Escape", InputActionType.Button, "<Keyboard>/escape");
        Player_InGame = new InGameActions(map);
    }

    /// <summary>
    /// The one button is the space key, the left mouse button or a touch.
    /// </summary>
    private static void AddOneButtonAction(InputActionMap map, string name)
    {
        InputAction action = map.AddAction(name, InputActionType.Button, "<Keyboard>/space");
        action.AddBinding("<Mouse>/leftButton");
        action.AddBinding("<Touchscreen>/primaryTouch/press");
    }

    /// <summary>
    /// The Player_InGame map: enables and disables its three actions together.
    /// </summary>
    public class InGameActions
    {
        private readonly InputActionMap map;

        public InputAction OneBtn { get; }
        public InputAction DeathScreenReset { get; }
        public InputAction Escape { get; }

        public InGameActions(InputActionMap map)
        {
            this.map = map;
            OneBtn = map.FindAction("OneBtn");
            DeathScreenReset = map.FindAction("DeathScreenReset");
            Escape = map.FindAction("Escape");
        }

        public void Enable()
        {
            map.Enable();
        }

        public void Disable()
        {
            map.Disable();
        }
    }
}
