using UnityEngine;

namespace Player
{
    // The purchase view and the parental gate the code loads from Resources, in their plainest form (blank art), and the
    // lock plate a scene puts over paid content.
    public static partial class Scenes
    {
        public static void RegisterIap()
        {
            var view = PurchaseView();
            Host.RegisterResource("UI/InAppUIView_en", view);
            Host.RegisterResource("UI/InAppUIView_ru", view);
            Host.RegisterResource("UI/ParentalGateUIView", ParentalGateView("ParentalGateUIView", new Vector3(560f, 280f, 0f)));
            Host.RegisterResource("UI/ParentalGateUIView_P", ParentalGateView("ParentalGateUIView_P", new Vector3(280f, 560f, 0f)));
        }

        // A button with a collider of the given size, no wobble.
        static T Button<T>(GameObject parent, string name, Vector3 position, Vector3 size) where T : ButtonWidget
        {
            var go = new GameObject(name, typeof(BoxCollider));
            go.transform.parent = parent.transform;
            go.transform.localPosition = position;
            go.GetComponent<BoxCollider>().size = size;
            var button = go.AddComponent<T>();
            button.widgetSettings = button.widgetSettings ?? new ButtonWidget.ButtonWidgetSettings { touchEffect = new TouchEffectParameters() };
            button.widgetSettings.isTouchEffect = false; // on an awake button the settings Awake filled in (widget, collider) stay
            return button;
        }

        // The purchase screen: its controller, the message text and the store command buttons.
        static GameObject PurchaseView()
        {
            var view = Host.CreatePrefab("InAppUIView");
            view.transform.localPosition = new Vector3(0f, 0f, -1f);
            var text = new GameObject("TextIAPMessage");
            text.transform.parent = view.transform;
            text.AddComponent<TextMesh>();
            var commands = new[] { IAPAction.Purchase, IAPAction.Restore, IAPAction.Close };
            var places = new[] { new Vector3(-3f, -2f, 0f), new Vector3(3f, -2f, 0f), new Vector3(7f, 4f, 0f) };
            for (int i = 0; i < commands.Length; i++)
            {
                var button = Button<IAPUICommandButton>(view, commands[i].ToString(), places[i], new Vector3(2f, 1f, 1f));
                button.action = commands[i];
                button.hookEsc = commands[i] == IAPAction.Close;
                button.widgetSettings.parentalGate = false;
            }
            view.AddComponent<IAPUIViewController>();
            AddBuyMenuAnim(view);
            return OnUILayer(view); // seen and tapped through the UI camera, over the touch wall
        }

        // The gate, laid out in screen points (the service scales it to the camera): a close box at the top right (of a
        // 1280x720 screen, or of a 720x1280 one for the portrait prefab), and the tinted back screen.
        static GameObject ParentalGateView(string name, Vector3 closeBox)
        {
            var gate = Host.CreatePrefab(name);
            var back = new GameObject("BackScreen", typeof(MeshRenderer));
            back.transform.parent = gate.transform;
            back.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Color")) { color = Color.white };
            back.AddComponent<ParentalGateBackScreen>();
            var close = gate.AddComponent<BoxCollider>();
            close.center = closeBox;
            close.size = new Vector3(80f, 80f, 10f);
            gate.AddComponent<ParentalGateController>();
            return gate;
        }

        // A lock over paid content: a tap asks the parental gate, then opens the purchase screen for the product.
        public static IAPUILockButton LockPlate(GameObject parent, string productName, Vector3 position)
        {
            var lockButton = Button<IAPUILockButton>(parent, "Lock_" + productName, position, new Vector3(2f, 2f, 1f));
            lockButton.productName = productName;
            return lockButton;
        }
    }
}
