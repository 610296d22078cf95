using UnityEngine;

namespace Player
{
    // The dance mode's UI (DanceUIController): eight dance buttons (NB/AB children, pulse clip), the radio
    // (three children before the helper hands), home, the tutorial hands, the UI camera and the fade overlay.
    public static partial class Scenes
    {
        static DanceButton DanceBtn(GameObject parent, string name, DanceButtonType type, Vector3 pos)
        {
            var go = Child(parent, name, pos);
            go.AddComponent<BoxCollider2D>();
            var btn = go.AddComponent<DanceButton>();
            btn.btnType = type;
            return btn;
        }

        static void BuildDanceUI(GameObject dance, Caltavel_Buttons_Anim buttonsAnim)
        {
            if (GameObject.FindGameObjectWithTag("UICamera") == null)
            {
                var uiCam = new GameObject("UICamera", typeof(Camera));
                uiCam.tag = "UICamera";
                uiCam.transform.position = new Vector3(0f, 0f, -10f);
                uiCam.GetComponent<Camera>().orthographic = true;
                uiCam.GetComponent<Camera>().orthographicSize = 5f;
                uiCam.GetComponent<Camera>().depth = 10f;
                uiCam.GetComponent<Camera>().clearFlags = CameraClearFlags.Depth; // an overlay: what it misses is looked for below it
            }
            if (Object.FindObjectOfType<Fading>() == null)
            {
                new GameObject("Fading").AddComponent<Fading>();
            }
            Host.RegisterResource("Animation/Dance", Clip("Dance", 1f, 0.3f));
            foreach (var song in new[] { "dance1", "dance2" })
            {
                var clip = AudioClip.Create(song, 44100 * 12, 1, 44100, false);
                Host.RegisterResource("Sounds/" + song, clip);
            }
            var ui = Child(dance, "DanceUI");
            var buttons = new GameObject[8];
            var anims = new Animation[8];
            for (int i = 0; i < 8; i++)
            {
                var btn = DanceBtn(ui, "B_" + (i + 1) + "A", DanceButtonType.B_1A + i, new Vector3(-5.25f + 1.5f * i, -4f, 0f));
                Child(btn.gameObject, "NB");
                Child(btn.gameObject, "AB").SetActive(false);
                btn.gameObject.AddComponent<CircleCollider2D>();
                anims[i] = AddAnimation(btn.gameObject, Clip("Button-dance", 1f, 0.1f));
                buttons[i] = btn.gameObject;
            }
            var radio = DanceBtn(ui, "Radio", DanceButtonType.radio, new Vector3(5f, 3.5f, 0f)).gameObject;
            Child(radio, "Body");
            Child(radio, "Dot");
            Child(radio, "Light");
            var home = DanceBtn(ui, "Home", DanceButtonType.home, new Vector3(-5.5f, 4f, 0f)).gameObject;
            buttonsAnim._buttons = anims;
            buttonsAnim._animInfo = (Caltavel_Info.AnimInfo)Beat("Button-dance");
            buttonsAnim._animInfoRadio = (Caltavel_Info.AnimInfo)Beat("Radio-dance");
            buttonsAnim.radio = AddAnimation(radio, Clip("Radio-dance", 1f, 0.1f));
            var hands = ui.AddComponent<DanceHandHelper>();
            hands.handHelper = Host.CreatePrefab("HandHelper");
            hands.touchHelper = Host.CreatePrefab("TouchHelper");
            hands.buttonBounce = Clip("Button-bounce", 0.5f);
            hands.radioBounce = Clip("Radio-bounce", 0.5f);
            var controller = ui.AddComponent<DanceUIController>();
            controller.buttons = buttons;
            controller.radio = radio;
            controller.home = home;
            controller.buttonsAnim = buttonsAnim;
        }
    }
}
