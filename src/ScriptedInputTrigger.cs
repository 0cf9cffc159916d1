/*
 * Calls TriggerScriptedInput on any entering collider with PlayerMovement, on every entry.
 */
using UnityEngine;

public class ScriptedInputTrigger : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        if(other.GetComponent<PlayerMovement>() != null)
        {
            other.GetComponent<PlayerMovement>().TriggerScriptedInput();
        }
    }
}
