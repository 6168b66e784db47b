using System;
using System.Collections.Generic;
using NetCheckout;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The checkout through quabeTixCheckout and a PayPal toggle (ToggleProcessors), billed by the
/// NetCheckout stand-in, in German so the button title shows its translation.
/// </summary>
[Collection("Engine")]
public class CheckoutTests : IDisposable
{
    /// <summary>
    /// One entry per BuyItem callback, in call order. Data is cast with as, so an entry's order is
    /// null whenever data is not an Order.
    /// </summary>
    readonly List<(bool success, Order order)> bought = new List<(bool, Order)>();
    readonly quabeTixCheckout shop;

    public CheckoutTests()
    {
        Engine.Reset();
        // This is static, so it is cleared before the scene is built; otherwise a value left by an
        // earlier test would carry over.
        ToggleProcessors.paypalProcessor = false;
        Engine.RegisterScene("Checkout", () =>
        {
            new GameObject("Checkout", typeof(quabeTixCheckout));
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            GameObject paypal = new GameObject("PayPal", typeof(Toggle), typeof(ToggleProcessors));
            new GameObject("Label", typeof(Text)).transform.SetParent(paypal.transform);
            paypal.GetComponent<ToggleProcessors>().paypalFlag = true;
        });
        Engine.LoadScene("Checkout");
        Engine.Frame();
        shop = GameObject.Find("Checkout").GetComponent<quabeTixCheckout>();
        shop.StartCoroutine(LanguageManager.LoadLanguage(2));
        shop.BuyItem("Solitaire VR", "Buy Now", "Full game", "4.99 USD", 2, (success, data) => bought.Add((success, data as Order)));
        Engine.Frame();
    }

    public void Dispose()
    {
        ToggleProcessors.paypalProcessor = false;
        // MoveNext is called once with no engine driving the routine, so only the first step of
        // LoadLanguage(0) runs here.
        LanguageManager.LoadLanguage(0).MoveNext();
    }

    [Fact]
    public void BuyingOpensAnUnpaidOrderAndSwitchingToPayPalReplaysIt()
    {
        (bool success, Order order) = Assert.Single(bought);
        Assert.False(success);
        Assert.StartsWith("stripe-", order.id);
        Assert.Equal("unpaid", order.status);
        GameObject window = GameObject.Find("NetCheckout Window(Clone)");
        Assert.Equal("Jetzt kaufen", window.transform.Find("Button").GetComponent<Text>().text);
        Assert.Equal(Camera.main, window.GetComponent<Canvas>().worldCamera);

        Toggle paypal = GameObject.Find("PayPal").GetComponent<Toggle>();
        paypal.isOn = true;
        // OnUpdate is called by hand, and two frames follow before any assertion. The test expects
        // this switch to produce exactly one more callback, with a "paypal-" id and the same item,
        // price and quantity.
        paypal.GetComponent<ToggleProcessors>().OnUpdate();
        Engine.Frame();
        Engine.Frame();

        Assert.Equal(Camera.main, GameObject.Find("NetCheckout Window(Clone)").GetComponent<Canvas>().worldCamera);
        Assert.Equal(2, bought.Count);
        Order replayed = bought[1].order;
        Assert.StartsWith("paypal-", replayed.id);
        Assert.Equal(("Full game", "4.99 USD", 2, "unpaid"), (replayed.item, replayed.price, replayed.quantity, replayed.status));
    }

    [Fact]
    public void CancelOrderExpiresTheOrderAndClosesItsWindow()
    {
        quabeTixCheckout.CancelOrder();
        Engine.Frame();

        Assert.Equal("expired", bought[0].order.status);
        // Find matches only live, active objects, so null means no such window remains in that
        // state.
        Assert.Null(GameObject.Find("NetCheckout Window(Clone)"));
    }

    [Fact]
    public void GetOrderDataAndEmailSkipANullCallback()
    {
        string id = bought[0].order.id;
        Checkout.MarkPaidForTests(bought[0].order, "player@example.com");
        // Null callbacks go first, and the test only needs them not to throw. A real callback then
        // checks the email set by MarkPaidForTests.
        shop.GetOrderData(id, null);
        shop.GetOrderEmail(id, null);

        object email = null;
        shop.GetOrderEmail(id, (success, data) => email = data);
        Assert.Equal("player@example.com", email);
    }
}
