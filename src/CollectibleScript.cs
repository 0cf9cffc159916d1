/*
 * A pickup that runs only on the player's first contact. It reports the pickup to the game
 * manager, plays its sound and hides its sprite, but the object itself stays in place. Start
 * throws if there is no game manager.
 */
using System;
using UnityEngine;

public class CollectibleScript : MonoBehaviour
{
    private GameManager gameManager;

    [SerializeField] private AudioSource pickupSFX;
    
    private SpriteRenderer sprite;

    private bool collected;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        gameManager = GameManager.instance;
        sprite = GetComponent<SpriteRenderer>();

        if (gameManager == null)
        {
            throw new Exception("No GameManager found for Collectibles!");
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if(collected)
            return;
        if (other.GetComponent<PlayerMovement>() != null)
        {
            gameManager.collectedCollectible();
            pickupSFX.Play();
            sprite.enabled = false;
            // The hidden collider still exists, so this flag is what stops a second count when the
            // player enters it again.
            collected = true;
        }
    }
}
