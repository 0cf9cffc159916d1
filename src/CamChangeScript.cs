/*
 * A one-shot trigger zone: the first time a collider with PlayerMovement enters, it copies its
 * inspector values into the camera follower and forces the camera to update. Start caches that
 * follower from the game manager, so Start has to run before any trigger. Any later entries,
 * including re-entries, do nothing.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class CamChangeScript : MonoBehaviour
{
    [SerializeField] private bool overrideTarget; //if 'overridefollowTarget' is set, this overrides
    [SerializeField] private bool overrideTargetResetToPlayer; //if 'overridefollowTarget' is set, this overrides
    [SerializeField] private GameObject overrideTargetObject;
    [SerializeField] private float newXOffset = 2f;
    [SerializeField] private float newYOffset = 5f;
    [SerializeField] private bool followX;
    [SerializeField] private bool followY;
    [SerializeField] private float followLerpSpeed = 20f;
    [SerializeField] private float newCamSize = 5f;
    [SerializeField] private float zoomLerpSpeed = 10f;
    private GameManager gameManager;
    private CamFollowScript cam;

    private bool triggered;

    private void Start()
    {
        gameManager = GameManager.instance;
        if (gameManager == null)
        {
            return;
        }

        cam = gameManager.getCam();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if(triggered || other.GetComponent<PlayerMovement>() == null)
            return;
        // The flag is set before anything is applied, which keeps the zone from firing a second
        // time.
        triggered = true;

        // The reset flag takes priority when both flags are set, so the camera follows the player
        // object rather than overrideTargetObject. When neither flag is set, the current follow
        // target is kept.
        if (overrideTarget || overrideTargetResetToPlayer)
        {
            cam.followTarget = overrideTargetResetToPlayer ? gameManager.getPlayer().gameObject : overrideTargetObject;
        }

        cam.followX = followX;
        cam.followY = followY;
        
        cam.xOffset = newXOffset;
        cam.yOffset = newYOffset;
        cam.camSize = newCamSize;
        cam.followLerpSpeed = followLerpSpeed;
        cam.zoomLerpSpeed = zoomLerpSpeed;
        
        cam.forceCamUpdate();
    }
}
