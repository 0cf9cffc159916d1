/*
 * The first time a PlayerMovement object enters this trigger, it opens the finish menu and has the
 * GameManager lock the pause menu; the flag blocks repeats.
 */
using UnityEngine;

public class OnTutorialEnd : MonoBehaviour
{
    [SerializeField] private IngamePauseMenu finishMenu;

    private bool triggered;

    private GameManager gameManager;

    private void Start()
    {
        gameManager = GameManager.instance;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (triggered || other.GetComponent<PlayerMovement>() == null)
            return;

        triggered = true;

        finishMenu.ToggleMenu(true);

        gameManager.TutorialLockPauseMenu();
    }
}
