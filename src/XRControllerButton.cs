/*
 * Calls gameController.UndoMovePR once per press of either controller button: the larger of the
 * two values is compared with last frame's, and only a rise across 0.5 triggers it.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class XRControllerButton : MonoBehaviour
{
    public GameController gameController;

    public InputActionReference leftButtonInput;
    public InputActionReference rightButtonInput;
    float prevInput = 0.0f;

    void Update()
    {
        float inputLeft = leftButtonInput.action.ReadValue<float>();
        float inputRight = rightButtonInput.action.ReadValue<float>();
        float inputMax = Mathf.Max(inputLeft, inputRight);
        if (prevInput < 0.5f && inputMax > 0.5f) gameController.UndoMovePR();
        prevInput = inputMax;
    }
}
