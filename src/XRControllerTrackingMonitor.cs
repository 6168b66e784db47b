/*
 * On Android, shows each hand's ray interactor object only while its controller is connected and
 * tracked, and hides it otherwise. Controllers are looked up once in Start and replaced whenever a
 * matching device connects, and Update polls their tracking state every frame. On other platforms
 * the component disables itself.
 */
using UnityEngine;
using UnityEngine.XR;
using System.Collections.Generic;
using UnityEngine.XR.Interaction.Toolkit;

public class XRControllerTrackingMonitor : MonoBehaviour
{
    [Header("Ray Interactors to Control")]
    public GameObject leftRayInteractorObject;
    public GameObject rightRayInteractorObject;

    private InputDevice leftController;
    private InputDevice rightController;

    private void Start()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            InitializeDevices();
            InputDevices.deviceConnected += OnDeviceConnected;
        }
        else this.enabled = false;
    }

    private void OnDestroy()
    {
        // Unsubscribes from the static event so the destroyed component is no longer called.
        InputDevices.deviceConnected -= OnDeviceConnected;
    }

    private void InitializeDevices()
    {
        List<InputDevice> devices = new List<InputDevice>();
        List<InputDevice> devices2 = new List<InputDevice>();

        InputDevices.GetDevicesWithCharacteristics(
            InputDeviceCharacteristics.Left | InputDeviceCharacteristics.Controller, devices);
        InputDevices.GetDevicesWithCharacteristics(
            InputDeviceCharacteristics.Right | InputDeviceCharacteristics.Controller, devices2);

        // Only the first matching device per hand is kept; if none is found the field stays a
        // default, invalid device until one connects.
        if (devices.Count > 0)
            leftController = devices[0];
        if (devices2.Count > 0)
            rightController = devices2[0];
    }

    private void OnDeviceConnected(InputDevice device)
    {
        // A newly connected device replaces the cached controller for each hand whose flag it has
        // together with the Controller flag.
        if ((device.characteristics & InputDeviceCharacteristics.Left)
            != InputDeviceCharacteristics.None &&
            (device.characteristics & InputDeviceCharacteristics.Controller)
            != InputDeviceCharacteristics.None)
        {
            leftController = device;
        }
        if ((device.characteristics & InputDeviceCharacteristics.Right)
            != InputDeviceCharacteristics.None &&
            (device.characteristics & InputDeviceCharacteristics.Controller)
            != InputDeviceCharacteristics.None)
        {
            rightController = device;
        }
    }

    private void Update()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // Control XRRayInteractor if it valid / tracked
            UpdateInteractorState(leftController, leftRayInteractorObject);
            UpdateInteractorState(rightController, rightRayInteractorObject);
        }
    }

    private void UpdateInteractorState(InputDevice device, GameObject interactorObject)
    {
        if (!device.isValid)
        {
            interactorObject?.SetActive(false);
            return;
        }

        // Query TrackingState
        if (device.TryGetFeatureValue(CommonUsages.isTracked, out bool isTracked))
        {
            interactorObject?.SetActive(isTracked);
        }
        else
        {
            // A device that cannot report isTracked is treated as untracked, which hides its ray.
            interactorObject?.SetActive(false);
        }
    }
}
