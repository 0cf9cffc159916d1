using UnityEngine;

public class AnimationManager : MonoBehaviour
{
  [SerializeField] Animator animator;

  /// <summary>
  /// Called when someone presses on the Credits button on the main menu to play the credit animation
  /// </summary>
  public void Play()
  {
    // Forcefully play show credits regardless of state machine conditions
    animator.Play("Base Layer.ShowCredits", 0, 0f);
  }
}
