/*
 * Kills the player on contact by calling PlayerDied on any entering collider that has
 * PlayerMovement.
 */
using UnityEngine;

public class ObstacleScript : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D other)
    {
        if(other.GetComponent<PlayerMovement>() != null)
        {
            other.GetComponent<PlayerMovement>().PlayerDied();
        }
    }
}
