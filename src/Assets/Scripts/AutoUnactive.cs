/*
 * Deactivates its game object once delay seconds pass after each enable; re-enabling resets the
 * deadline.
 */
using UnityEngine;

public class AutoUnactive : MonoBehaviour
{

    private float startTime;
    public float delay = 1.5f; 

    void OnEnable()
    {
        this.startTime = Time.time + this.delay;
    }
    void Update()
    {
        if (this.startTime < Time.time)
        {
            this.gameObject.SetActive(false);
        }
    }
}
