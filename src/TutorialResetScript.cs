using UnityEngine;

public class TutorialResetScript : MonoBehaviour
{
    [SerializeField] private GameObject RespawnPoint;


    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        
    }

    /// <summary>
    /// Any collider carrying PlayerMovement is moved to RespawnPoint. Only the position is changed.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.GetComponent<PlayerMovement>() != null)
        {
            // RespawnPoint must be assigned in the scene.
            other.GetComponent<PlayerMovement>().transform.position = RespawnPoint.transform.position; 
        }

    }
}
