/*
 * Note Script (Note.cs)
 * 
 * This script controls the behavior of an individual note in the game.
 * It handles movement down the screen, animation, and despawning.
 * 
 * Key Features:
 * - Moves notes down the screen (toward player)
 * - Visual feedback (scale punch) when created
 * - Turns white and punches its scale again after a set time
 * - Removes itself when it reaches a certain depth
 */

using UnityEngine;

/// <summary>
/// Controls the behavior of an individual note in the game.
/// Attach this to note prefabs that appear over time.
/// </summary>
public class Note : MonoBehaviour {
    public Vector3 direction;
    public float timeExplode;
    private float startTime;

    /// <summary>
    /// Called when the note object is first created.
    /// Used to start the visual effects.
    /// </summary>
    void Start()
    {
        // Start timing for the color change
        startTime = Time.time;

        // Play the initial appearance effect (little bounce)
        iTween.PunchScale(this.gameObject, Vector3.one, 0.5f);
    }

    /// <summary>
    /// Called once per frame.
    /// Handles movement and checks if it's time to change color/explode.
    /// </summary>
    void Update()
    {
        // Move the note down (toward player)
        transform.Translate(this.direction * Time.deltaTime * 5);

        // If note has passed the player (goes off screen), destroy it
        if (this.transform.localPosition.z < -5)
        {
            Destroy(this.gameObject);
        }

        // If the note has existed for 'timeExplode' seconds, then make it turn white
        if (startTime > 0 && Time.time > startTime + timeExplode)
        {
            // Make sure this only happens once
            startTime = -1;

            // Change color to white
            GetComponent<Renderer>().material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f));

            // Make it "explode" (bounce effect)
            iTween.PunchScale(this.gameObject, Vector3.one * 0.5f, 0.5f);
        }
    }
}
