using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each gift card toggle sets its label color, and the one marked paypalFlag also drives the static
/// processor choice that the checkout reads.
/// </summary>
public class ToggleProcessors : MonoBehaviour
{
    public bool paypalFlag;

    public static bool deactivateStripe;
    public static bool deactivatePaypal;

    /// <summary>
    /// Static so the choice survives scene loads and can be read by the checkout each frame.
    /// </summary>
    public static bool paypalProcessor; // flag to switch between Stripe/PayPal

    private void Start()
    {
        // When PayPal was picked earlier, the toggles are restored on scene entry: the PayPal one
        // on with black text, the rest off with white.
        if (paypalProcessor)
        {
            // when we enter a level from the carousel/win animation with a previously selected PayPal gift card toggle set to true
            // then we have to activate the appropriate gift card toggle
            if (paypalFlag) // PayPal gift card toggle
            {
                gameObject.GetComponent<Toggle>().isOn = true;
                gameObject.GetComponentInChildren<Text>().color = Color.black;
            }
            else
            {
                gameObject.GetComponent<Toggle>().isOn = false;
                gameObject.GetComponentInChildren<Text>().color = Color.white;
            }
        }
    }

    /// <summary>
    /// Meant to be wired to the toggle's value-changed event.
    /// </summary>
    public void OnUpdate()
    {
        // only activated in the game scene when the carousel has been selected and this gui object is the child!
        //
        // note that the font animation is independent from the gift cards toggle button event!
        // font animation:      toggle == true  -> color 'black' (default)
        //                      toggle == false -> color 'white'
        if (gameObject.GetComponent<Toggle>().isOn)
            gameObject.GetComponentInChildren<Text>().color = Color.black;
        else
            gameObject.GetComponentInChildren<Text>().color = Color.white;

        // only set the (static) flag when the toggle has been selected in the carousel of the game Scene
        if (paypalFlag)
            paypalProcessor = gameObject.GetComponent<Toggle>().isOn;
    }
}
