/*
 * A launch pad that replaces a player's velocity, either as soon as the player enters or, if input
 * is required, when the player raises its input event while inside. It boosts at most once per
 * stay. Leaving unsubscribes, clears the cached player and rigidbody, and re-arms the pad. Before
 * the launch it either starts or ends the player's scripted timer, and it tells the player it is
 * in a jump pad, passing a slowdown factor. The launch direction comes from the pad's rotation,
 * or, with overrideJumpAngle, from a line from the player toward the widget's point.
 */
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(Vector2WidgetComponent))]
public class JumpPad : MonoBehaviour
{
    [SerializeField] private bool needsInputToTrigger;
    
    [Header("General")]
    [SerializeField] private float boostStrength = 5f;
    [SerializeField] private float jumpUpSlowdownMultiplier = 1f;
    
    [Header("Slowdown")]
    [SerializeField] private bool overrideJumpPadSlowdown;

    
    [Header("ScriptedEvents")]
    [SerializeField] private bool disableGravity; //If true, disables gravity for the duration of the next two
    [SerializeField] private bool overrideJumpAngle; //If true, overrides the jump angle to be inline with the player. Player cant influence jump angle mid air
    [SerializeField] private float playerLoseControlTimer; 

    [SerializeField] private bool endScriptTimerEarly; //If true, tells the player to stop its scripted timer. If not it will be over after the playerLoseControlTimer
    [SerializeField] private bool overrideEndEarlyState;
    [SerializeField] private EPlayerMovementState changePlayerStateOnEarlyEnd;
    
    private Vector2WidgetComponent vector2DWidget;
    
    private Vector2 jumpVector;
    
    private PlayerMovement player;
    private Rigidbody2D rb;

    private bool hasBoosted;

    void Awake()
    {
        vector2DWidget = GetComponent<Vector2WidgetComponent>();

        if (!overrideJumpAngle)
        {
            // Local up is rotated by the pad's rotation, so a pad turned 90 degrees about z
            // launches along -x at boostStrength. This is computed only once, so rotating the pad
            // later does not change the launch.
            jumpVector = (transform.rotation * Vector2.up) * boostStrength;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if(other.GetComponent<PlayerMovement>() != null)
        {
            player = other.GetComponent<PlayerMovement>();
            rb = other.GetComponent<Rigidbody2D>();
            if (needsInputToTrigger)
            {
                // The exit handler removes this subscription, and hasBoosted limits the pad to one
                // boost until the player leaves.
                player.PlayerHitInputEvent += boostPlayer;
            }
            else
            {
                boostPlayer();
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if(other.GetComponent<PlayerMovement>() != null && player == other.GetComponent<PlayerMovement>())
        {
            player.PlayerHitInputEvent -= boostPlayer;
            player = null;
            rb = null;

            hasBoosted = false;
        }
    }
    
    private void boostPlayer()
    {
        if(hasBoosted)
            return;
        
        // Either the player's scripted timer ends early with the chosen state, or a new one starts
        // for playerLoseControlTimer seconds, optionally with gravity off.
        if(endScriptTimerEarly)
            player.StopScriptedTimer(overrideEndEarlyState, changePlayerStateOnEarlyEnd);
        else
            player.StartScriptedTimer(playerLoseControlTimer, disableGravity);
        
        // The widget vector is in the pad's local space; TransformPoint turns it into the world
        // point to aim at.
        Vector2 mouseTarget = transform.TransformPoint(vector2DWidget.DirectionVector);

        if (overrideJumpAngle)
        {
            Vector2 direction = (mouseTarget - (Vector2)player.transform.position).normalized;
            jumpVector = direction * boostStrength;
        }
        
        // The factor is 0.75, or jumpUpSlowdownMultiplier times 0.75 when overridden; for example,
        // a multiplier of 2 gives 1.5.
        player.InJumpPad(overrideJumpPadSlowdown ? jumpUpSlowdownMultiplier * 0.75f : 0.75f);
        
        // The velocity is replaced, not added to, so the player's motion before the launch has no
        // effect on it.
        rb.linearVelocity = jumpVector;

        hasBoosted = true;
    }
    
    
}
