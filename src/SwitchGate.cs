/*
 * A gate that puts the player into switchIntoState on contact and hides itself while the player is
 * already in that state. Start subscribes to the player's state-change event and applies the
 * current state once, and OnDestroy unsubscribes. After the player passes through, the gate stops
 * changing its visibility.
 */
using UnityEngine;

public class SwitchGate : MonoBehaviour
{
    public EPlayerMovementState switchIntoState;
    
    private GameManager gameManager;
    private bool triggered;

    private void Start()
    {
        this.gameManager = GameManager.instance;

        if (this.gameManager == null)
        {
            return;
        }

        var player = this.gameManager.getPlayer();
        player.PlayerSwitchStateEvent += UpdateVisibility;
        UpdateVisibility(player.getCurrentState());
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.GetComponent<PlayerMovement>() != null)
        {
            // Set before updateState, so any state-change callback after this leaves the gate's
            // visibility alone.
            this.triggered = true;
            other.GetComponent<PlayerMovement>().updateState(this.switchIntoState);
        }
    }

    private void UpdateVisibility(EPlayerMovementState newState)
    {
        if (!this.triggered)
        {
            var shouldBeActive = this.switchIntoState != newState;
            // Deactivating the object also stops its trigger, so the gate cannot fire while the
            // player is already in its state.
            this.gameObject.SetActive(shouldBeActive);
        }
    }

    private void OnDestroy()
    {
        if (this.gameManager != null)
        {
            this.gameManager.getPlayer().PlayerSwitchStateEvent -= UpdateVisibility;
        }
    }
}
