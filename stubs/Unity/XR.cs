// Stand-in for Unity's XR packages as far as the game names them: the XR Interaction Toolkit
// (XRSimpleInteractable, XRRayInteractor, select events, interaction layers), the Input System's
// InputActionReference, UnityEngine.XR devices and Unity.Services.Core. A ray interactor selects
// the nearest interactable its ray hits once its select value passes 0.5 and deselects when the
// value falls back; the Player sets the values as the controllers would.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        float current;
        public T ReadValue<T>() where T : struct => (T)(object)current;
        /// <summary>Device side: the value the control reads now (a trigger's pull, 0..1).</summary>
        public void SetValue(float value) { current = value; }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; } = new InputAction();
    }
}

namespace UnityEngine.XR.Interaction.Toolkit
{
    public struct InteractionLayerMask
    {
        public int value;
        /// <summary>Only the "Default" layer (bit 0) exists; any other name adds nothing.</summary>
        public static InteractionLayerMask GetMask(params string[] layerNames) =>
            new InteractionLayerMask { value = layerNames.Contains("Default") ? 1 : 0 };
        public static implicit operator int(InteractionLayerMask m) => m.value;
    }

    public class SelectEnterEventArgs
    {
        public IXRSelectInteractor interactorObject { get; set; }
        public IXRSelectInteractable interactableObject { get; set; }
    }

    public class SelectExitEventArgs
    {
        public IXRSelectInteractor interactorObject { get; set; }
        public IXRSelectInteractable interactableObject { get; set; }
    }

    public class SelectEnterEvent : UnityEvent<SelectEnterEventArgs> { }
    public class SelectExitEvent : UnityEvent<SelectExitEventArgs> { }
}

namespace UnityEngine.XR.Interaction.Toolkit.Interactables
{
    public interface IXRInteractable { Transform transform { get; } }
    public interface IXRSelectInteractable : IXRInteractable { }

    public class XRBaseInteractable : MonoBehaviour, IXRSelectInteractable
    {
        public InteractionLayerMask interactionLayers = new InteractionLayerMask { value = 1 };
        public SelectEnterEvent selectEntered = new SelectEnterEvent();
        public SelectExitEvent selectExited = new SelectExitEvent();
    }

    public class XRSimpleInteractable : XRBaseInteractable { }
}

namespace UnityEngine.XR.Interaction.Toolkit.Interactors
{
    using UnityEngine.InputSystem;

    public interface IXRSelectInteractor { Transform transform { get; } }

    public class XRBaseInteractor : MonoBehaviour, IXRSelectInteractor
    {
        public InteractionLayerMask interactionLayers = new InteractionLayerMask { value = 1 };
        /// <summary>The control whose value selects (the controller's trigger).</summary>
        public InputActionReference selectInput;
        public Transform attachTransform;
        internal XRBaseInteractable selected;

        public virtual Transform GetAttachTransform(IXRInteractable interactable) => attachTransform != null ? attachTransform : transform;

        internal virtual XRBaseInteractable FindTarget() => null;

        /// <summary>One interaction step for every interactor, run by the engine before Update.</summary>
        internal static void StepAll()
        {
            foreach (XRBaseInteractor i in Engine.LiveObjects().Where(g => !g.IsPrefab)
                         .SelectMany(g => g.GetComponents<XRBaseInteractor>()).ToList())
                i.Step();
        }

        void Step()
        {
            bool working = isActiveAndEnabled;
            float v = working && selectInput != null ? selectInput.action.ReadValue<float>() : 0;
            if (selected != null && (v < 0.5f || !selected))
            {
                XRBaseInteractable s = selected;
                selected = null;
                if (s) s.selectExited.Invoke(new SelectExitEventArgs { interactorObject = this, interactableObject = s });
            }
            else if (selected == null && working && v > 0.5f)
            {
                XRBaseInteractable target = FindTarget();
                if (target == null) return;
                selected = target;
                target.selectEntered.Invoke(new SelectEnterEventArgs { interactorObject = this, interactableObject = target });
            }
        }
    }

    public class XRRayInteractor : XRBaseInteractor
    {
        public float maxRaycastDistance = 30;

        /// <summary>The nearest enabled interactable on a shared layer whose collider the ray (forward) hits.</summary>
        internal override XRBaseInteractable FindTarget()
        {
            Ray ray = new Ray(transform.position, transform.forward);
            XRBaseInteractable best = null;
            float bestDistance = maxRaycastDistance;
            foreach (Collider c in Physics.Colliders())
            {
                XRBaseInteractable it = c.GetComponent<XRBaseInteractable>();
                if (it == null || !it.isActiveAndEnabled || (it.interactionLayers.value & interactionLayers.value) == 0) continue;
                if (Physics.Raycast(ray, c, out float d) && d < bestDistance) { best = it; bestDistance = d; }
            }
            return best;
        }
    }
}

namespace UnityEngine.XR
{
    [Flags]
    public enum InputDeviceCharacteristics { None = 0, HeadMounted = 1, Camera = 2, HeldInHand = 4, HandTracking = 8, EyeTracking = 16, TrackedDevice = 32, Controller = 64, TrackingReference = 128, Left = 256, Right = 512, Simulated6DOF = 1024 }

    public struct InputFeatureUsage<T>
    {
        public string name;
        public InputFeatureUsage(string name) { this.name = name; }
    }

    public static class CommonUsages
    {
        public static InputFeatureUsage<bool> isTracked = new InputFeatureUsage<bool>("IsTracked");
    }

    /// <summary>A tracked device; none is connected on this machine.</summary>
    public struct InputDevice
    {
        public bool isValid => false;
        public InputDeviceCharacteristics characteristics => InputDeviceCharacteristics.None;
        public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value) { value = false; return false; }
    }

    public static class InputDevices
    {
        public static event Action<InputDevice> deviceConnected;
        public static void GetDevicesWithCharacteristics(InputDeviceCharacteristics characteristics, List<InputDevice> inputDevices) => inputDevices.Clear();
    }
}

namespace Unity.Services.Core
{
    public static class UnityServices { }
}

namespace Unity.Services.Core.Environments
{
    public static class EnvironmentsExtensions { }
}
