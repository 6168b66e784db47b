// The host's part for the checkout and no more: one scene holding quabeTixCheckout, the main camera
// and the two processor toggles (Stripe, and PayPal with paypalFlag), each wired to
// ToggleProcessors.OnUpdate as the inspector wires its value-changed event. It buys an item,
// switches to PayPal and back, restyles the window, asks for the order's data and e-mail and
// cancels the order, printing every answer and the window. Billing is the NetCheckout stand-in, so
// the order stays unpaid.
using NetCheckout;
using UnityEngine;
using UnityEngine.UI;

Engine.Reset();
ToggleProcessors.paypalProcessor = false;
Engine.RegisterScene("Checkout", () =>
{
    new GameObject("Checkout", typeof(quabeTixCheckout));
    new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
    ToggleGroup group = new GameObject("Processors", typeof(ToggleGroup)).GetComponent<ToggleGroup>();
    AddToggle("Stripe", false, group, true);
    AddToggle("PayPal", true, group, false);
});
Engine.LoadScene("Checkout");
Engine.Frame();

quabeTixCheckout shop = GameObject.Find("Checkout").GetComponent<quabeTixCheckout>();
shop.StartCoroutine(LanguageManager.LoadLanguage(2));
System.Console.WriteLine("Language: " + LanguageManager.langNames[LanguageManager.loadedLang]);

string orderId = null;
System.Console.WriteLine("BuyItem");
shop.BuyItem("Solitaire VR: all six games", "Buy Now", "Solitaire VR", "4.99 USD", 1, Answer("  order"));
Engine.Run(0.1f);
ShowWindow();

System.Console.WriteLine("PayPal toggle on");
GameObject.Find("PayPal").GetComponent<Toggle>().isOn = true;
Engine.Frame();
ShowWindow();

System.Console.WriteLine("Stripe toggle on");
GameObject.Find("Stripe").GetComponent<Toggle>().isOn = true;
Engine.Frame();

System.Console.WriteLine("Set the window's header, button and image");
shop.SetOrderWindowHeader("Unlock every game");
shop.SetOrderWindowButton("Pay now");
shop.SetOrderWindowImage(1, new Sprite { name = "Gold Deck" });
Engine.Frame();
ShowWindow();

System.Console.WriteLine("GetOrderData and GetOrderEmail " + orderId);
shop.GetOrderData(orderId, Answer("  data"));
shop.GetOrderEmail(orderId, Answer("  e-mail"));

System.Console.WriteLine("CancelOrder");
quabeTixCheckout.CancelOrder();
Engine.Frame();
ShowWindow();
shop.GetOrderData(orderId, Answer("  data"));

// Prints a checkout answer and keeps the id of the last order opened.
action Answer(string what) => delegate (bool success, object data)
{
    System.Console.WriteLine(what + ": success " + success + ", " + data);
    if (data is Order order) orderId = order.id;
};

void ShowWindow()
{
    GameObject window = GameObject.Find("NetCheckout Window(Clone)");
    if (window == null)
    {
        System.Console.WriteLine("  window: closed");
        return;
    }
    Camera camera = window.GetComponent<Canvas>().worldCamera;
    System.Console.WriteLine("  window: camera " + (camera == null ? "none" : camera.name) + " at " + window.transform.position);
    foreach (Transform part in window.transform)
    {
        Text text = part.GetComponent<Text>();
        Sprite sprite = part.GetComponent<Image>()?.sprite;
        System.Console.WriteLine("    " + part.name + ": " + (text != null ? text.text : sprite == null ? "no sprite" : sprite.name));
    }
}

static void AddToggle(string name, bool paypalFlag, ToggleGroup group, bool on)
{
    GameObject toggle = new GameObject(name, typeof(Toggle), typeof(ToggleProcessors));
    new GameObject("Label", typeof(Text)).transform.SetParent(toggle.transform);
    toggle.GetComponentInChildren<Text>().text = name;
    toggle.GetComponent<ToggleProcessors>().paypalFlag = paypalFlag;
    Toggle t = toggle.GetComponent<Toggle>();
    t.group = group;
    t.isOn = on;
    t.onValueChanged.AddListener(value => toggle.GetComponent<ToggleProcessors>().OnUpdate());
}
