using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
/// <summary>
/// Created at runtime by GameManager; owns its own input actions so escape still works while the
/// game is paused.
/// </summary>
public class PauseScript : MonoBehaviour
{
  public Player_InputAction inputActions; // input system for the player

  private void Awake()
  {
    inputActions = new Player_InputAction();
  }

  private void OnEnable()
  {
    inputActions.Player_InGame.Enable();
    // Subscribed after Enable and removed before Disable, so disabling the object leaves no stale
    // handler.
    inputActions.Player_InGame.Escape.performed += OnPause;
  }

  private void OnDisable()
  {
    inputActions.Player_InGame.Escape.performed -= OnPause;
    inputActions.Player_InGame.Disable();
  }

  /// <summary>
  /// called when escape key was presesd
  /// </summary>
  private void OnPause(InputAction.CallbackContext ctx)
  {
    GameManager.instance.OnPlayerPause();
  }
}
