using NetCheckout;
using System.Collections;
using UnityEngine;

/// <summary>
/// Wraps the checkout and rebuilds it when the payment processor toggle changes, replaying the last
/// order on the new processor.
/// </summary>
public class quabeTixCheckout : MonoBehaviour
{
    /// <summary>
    /// Static so CancelOrder can reach it without an instance; each new instance's Awake replaces
    /// it with a fresh Stripe checkout.
    /// </summary>
    private static Checkout checkout;

    // toggle for Stripe/PayPal switch, if flag is true we want to use PayPal
    private bool prevPaypalProcessor;

    // order window header
    private string theader;

    // product declaration
    private string tname;
    private string tprice;
    private int    tquantity;
    private string tbuttonTitle;
    private action tonComplete;

    private void Awake()
    {
        checkout = new Checkout(new StripeClient());
    }

    // cancels the current order
    public static void CancelOrder() 
    {
        checkout.client.ExpireOrder();
    }

    private void Update()
    {
        // switch between Stripe and PayPal if the selected payment processor has changed
        if (ToggleProcessors.paypalProcessor != prevPaypalProcessor)
        {
            ICheckoutClient o = ToggleProcessors.paypalProcessor
                ? new PayPalClient()
                : new NetCheckout.StripeClient();

            checkout = new Checkout(o);

            SetOrderWindowHeader(theader);
            SetOrderWindowButton(tbuttonTitle);
            // The order is replayed only once BuyItem has set one, and its new window is placed as
            // BuyItem places it.
            if (tname != null)
            {
                checkout.Buy(tname, tprice, tquantity, tonComplete);
                StartCoroutine(SetCanvasCamera());
            }
        }
        prevPaypalProcessor = ToggleProcessors.paypalProcessor;
    }

    public void BuyItem(string header, string buttonTitle, string name, string price, int quantity, action onComplete)
    {
        theader = header;
        tname = name;
        tprice = price;
        tquantity = quantity;
        tonComplete = onComplete;
        tbuttonTitle = buttonTitle;

        SetOrderWindowHeader(header);
        SetOrderWindowButton(tbuttonTitle);
        checkout.Buy(name, price, quantity, onComplete);
        // Positioning must wait for the window the checkout creates.
        StartCoroutine(SetCanvasCamera());
    }

    private IEnumerator SetCanvasCamera()
    {
        GameObject canvas = null;
        // the checkout window ("NetCheckout Window(Clone)") may not exist yet,
        // so we have to wait until it has been instantiated before setting
        // the worldCamera of its canvas!
        while (canvas == null) {
            canvas = GameObject.Find("NetCheckout Window(Clone)");
            // Polls once per frame; the loop never ends if the window is never created.
            yield return 0;
        }
        canvas.GetComponent<Canvas>().worldCamera = Camera.main;
        // Fixed screen placement for the checkout window on this canvas.
        canvas.transform.position = new Vector3(840.0f, 638.0f, -0.01f);
    }

    public void GetOrderData(string orderId, action onComplete)
    {
        // The wrapper skips the callback when onComplete is null.
        checkout.GetOrderData(orderId, delegate(bool success, object data)
        {
            if (onComplete != null) onComplete(success, data);
        });
    }

    public void GetOrderEmail(string orderId, action onComplete)
    {
        checkout.GetOrderEmail(orderId, delegate (bool success, object data)
        {
            if (onComplete != null) onComplete(success, data);
        });
    }

    public void SetOrderWindowHeader(string text)
    {
        // MessageConfig is read, changed and assigned back, so the edit still applies if it is a
        // struct copy.
        var messageConfig = checkout.MessageConfig;
        messageConfig.orderWindow.header = text;
        checkout.MessageConfig = messageConfig;
    }

    public void SetOrderWindowButton(string text)
    {
        var messageConfig = checkout.MessageConfig;
        // The button text passes through LanguageManager as a key, while the header is used
        // exactly as given.
        messageConfig.orderWindow.buttonTitle = LanguageManager.GetText(text);
        checkout.MessageConfig = messageConfig;
    }

    public void SetOrderWindowImage(int windowIndex, Sprite sprite)
    {
        // Unlike the two setters above, this one does not assign messageConfig back to checkout.
        var messageConfig = checkout.MessageConfig;
        messageConfig.orderWindow.prefabIndex = windowIndex;
        messageConfig.orderWindow.sprite = sprite;
    }

    public void SetOrderWindow(int windowIndex)
    {
        checkout.MessageConfig.orderWindow.prefabIndex = windowIndex;
    }
}
