// Stand-in for the NetCheckout payment library (Checkout, its Stripe and PayPal clients, the order
// window and the `action` callback). NetCheckout is a billing service that is not on this machine:
// an order opens and shows its window, but no one can pay it here, so every order stays unpaid, its
// data and e-mail are not found, and ExpireOrder ends it. Only a test's own call to
// Checkout.MarkPaidForTests marks an order paid; nothing in a run calls it.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NetCheckout
{
    /// <summary>The answer of every checkout call: success, and the order, e-mail or reason.</summary>
#pragma warning disable CS8981 // the callers name the delegate in lower case
    public delegate void action(bool success, object data);
#pragma warning restore CS8981

    /// <summary>
    /// Opens orders on its client and shows the order window as MessageConfig describes it.
    /// </summary>
    public class Checkout
    {
        /// <summary>The one window on screen; opening an order replaces it (the old one hides at once).</summary>
        static GameObject window;
        static GameObject template;

        public ICheckoutClient client { get; }
        public MessageConfig MessageConfig { get; set; } = new MessageConfig();

        public Checkout(ICheckoutClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Opens an unpaid order and its window, then answers not paid with the order. With no item
        /// (or no quantity) nothing is opened.
        /// </summary>
        public void Buy(string name, string price, int quantity, action onComplete)
        {
            if (string.IsNullOrEmpty(name) || quantity < 1)
            {
                onComplete?.Invoke(false, "nothing to order");
                return;
            }
            Order order = client.OpenOrder(name, price, quantity);
            if (window != null) { window.SetActive(false); Object.Destroy(window); }
            window = Object.Instantiate(Template());
            OrderWindowView view = window.GetComponent<OrderWindowView>();
            view.config = MessageConfig;
            view.order = order;
            view.Show();
            order.window = window;
            onComplete?.Invoke(false, order);
        }

        /// <summary>Answers the order only once it is paid; otherwise why not.</summary>
        public void GetOrderData(string orderId, action onComplete)
        {
            Order order = client.FindOrder(orderId);
            if (order != null && order.status == "paid") onComplete?.Invoke(true, order);
            else onComplete?.Invoke(false, NotPaid(orderId, order));
        }

        /// <summary>Answers the buyer's e-mail only once the order is paid; otherwise why not.</summary>
        public void GetOrderEmail(string orderId, action onComplete)
        {
            Order order = client.FindOrder(orderId);
            if (order != null && order.status == "paid") onComplete?.Invoke(true, order.email);
            else onComplete?.Invoke(false, NotPaid(orderId, order));
        }

        /// <summary>
        /// For tests only: marks the order paid by this e-mail, as the service would once the buyer
        /// paid. No run path calls it.
        /// </summary>
        public static void MarkPaidForTests(Order order, string email)
        {
            order.status = "paid";
            order.email = email;
        }

        static string NotPaid(string orderId, Order order) =>
            order == null ? "order " + orderId + " not found" : "order " + orderId + " is " + order.status;

        /// <summary>The window asset, named as the callers find its clone: "NetCheckout Window(Clone)".</summary>
        static GameObject Template()
        {
            if (template != null) return template;
            template = Engine.BuildPrefab(() =>
            {
                GameObject w = new GameObject("NetCheckout Window", typeof(Canvas), typeof(OrderWindowView));
                foreach (string part in new[] { "Header", "Item", "Price", "Quantity", "Button" })
                    new GameObject(part, typeof(Text)).transform.SetParent(w.transform);
                new GameObject("Image", typeof(Image)).transform.SetParent(w.transform);
                return w;
            });
            return template;
        }
    }

    public class MessageConfig
    {
        public OrderWindow orderWindow = new OrderWindow();
    }

    /// <summary>
    /// How the order window looks. The service has several window designs picked by prefabIndex;
    /// the stand-in has one and only keeps the index.
    /// </summary>
    public class OrderWindow
    {
        public string header;
        public string buttonTitle;
        public int prefabIndex;
        public Sprite sprite;
    }

    /// <summary>One order: its id on the service, what is bought, and "unpaid", "expired" or "paid".</summary>
    public class Order
    {
        public string id { get; internal set; }
        public string item { get; internal set; }
        public string price { get; internal set; }
        public int quantity { get; internal set; }
        public string status { get; internal set; } = "unpaid";
        internal string email;
        internal GameObject window;

        public override string ToString() => id + ": " + quantity + " x " + item + " at " + price + ", " + status;
    }

    /// <summary>A payment processor's account: it keeps the orders opened on it.</summary>
    public interface ICheckoutClient
    {
        Order OpenOrder(string name, string price, int quantity);
        Order FindOrder(string orderId);
        /// <summary>Ends the current unpaid order and closes its window.</summary>
        void ExpireOrder();
    }

    public class StripeClient : ICheckoutClient
    {
        readonly OrderBook orders = new OrderBook("stripe");
        public Order OpenOrder(string name, string price, int quantity) => orders.Open(name, price, quantity);
        public Order FindOrder(string orderId) => orders.Find(orderId);
        public void ExpireOrder() => orders.ExpireCurrent();
    }

    public class PayPalClient : ICheckoutClient
    {
        readonly OrderBook orders = new OrderBook("paypal");
        public Order OpenOrder(string name, string price, int quantity) => orders.Open(name, price, quantity);
        public Order FindOrder(string orderId) => orders.Find(orderId);
        public void ExpireOrder() => orders.ExpireCurrent();
    }

    /// <summary>A client's orders; ids are the service's name and a number unique in the run.</summary>
    sealed class OrderBook
    {
        static int lastId;
        readonly string service;
        readonly List<Order> orders = new List<Order>();
        Order current;

        internal OrderBook(string service) { this.service = service; }

        internal Order Open(string name, string price, int quantity)
        {
            current = new Order { id = service + "-" + ++lastId, item = name, price = price, quantity = quantity };
            orders.Add(current);
            return current;
        }

        internal Order Find(string orderId) => orders.Find(o => o.id == orderId);

        internal void ExpireCurrent()
        {
            if (current == null || current.status != "unpaid") return;
            current.status = "expired";
            Object.Destroy(current.window);
            current = null;
        }
    }

    /// <summary>Shows the order and the checkout's MessageConfig on the window's texts and image.</summary>
    sealed class OrderWindowView : MonoBehaviour
    {
        internal MessageConfig config;
        internal Order order;

        void Update() => Show();

        internal void Show()
        {
            Set("Header", config.orderWindow.header);
            Set("Button", config.orderWindow.buttonTitle);
            Set("Item", order.item);
            Set("Price", order.price);
            Set("Quantity", order.quantity.ToString());
            transform.Find("Image").GetComponent<Image>().sprite = config.orderWindow.sprite;
        }

        void Set(string part, string text) => transform.Find(part).GetComponent<Text>().text = text ?? "";
    }
}
