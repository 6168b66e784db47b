/*
 * Each frame, deactivates its own GameObject once its local position lies within
 * proximityThreshold of its parent's origin; nothing here reactivates it.
 */
using UnityEngine;

//XR
using UnityEngine.XR.Interaction.Toolkit;

public class ControllerRaycasterControl : MonoBehaviour
{
    public float proximityThreshold = 0.02f; // Adjust as needed

    private void Update()
    {
		if (transform.localPosition.magnitude <= proximityThreshold)
		{
			gameObject.SetActive(false);
		}
    }
}
