using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    // The Main scene's input widgets, called from BuildUI: key/gamepad navigation and the swiped carousel of the
    // gallery's plates, the buttons' hover and toggle reactions, and the drawing screen's sprite GUI.
    public static partial class Scenes
    {
        // The start screen as a menu for keys and gamepads (TV): Horizontal/Vertical move the selection from the first
        // plate among the plates and the settings button, Submit presses the selected one with the emulated mouse
        // (GalleryController's tap, the button's press). Each plate shows a blank 2.5-unit sprite for its bounds.
        static void GalleryMenu(GameObject scroll, GameObject settings)
        {
            var menu = scroll.AddComponent<InputMTMenu>();
            menu.ExtraHierarchies = new[] { settings.transform };
            settings.AddComponent<InputMTButton>();
            menu.ResetSelection = InputMTMenu.ResetSelectionMode.AtStart;
            menu.EmulateMouse = true;
            foreach (var plate in scroll.GetComponentsInChildren<GalleryPlateController>(true))
            {
                BlankSprite(plate.gameObject, 2.5f);
                plate.gameObject.AddComponent<InputMTButton>();
                menu.FistItem = menu.FistItem ?? plate.gameObject;
            }
        }

        // The plate row as a carousel: a swipe or pan slides the gallery one plate slot (3 units) at a time.
        static void GalleryCarousel(GameObject gallery)
        {
            gallery.AddComponent<HScrollProxyWidget>().settings = new HScrollProxyWidget.HScrollSettings
            {
                itemWidth = 3f,
                moving = new HScrollProxyWidget.MovingData(),
                tapObjects = new HScrollProxyWidget.TapData(),
                boundFrameData = new HScrollProxyWidget.BoundFrameData { toPanFrame = new Dictionary<MageAppAspectRatio, Bounds>(), toTapFrame = new Dictionary<MageAppAspectRatio, Bounds>() },
            };
        }

        // The settings button grows while a finger is over it, and so does a gallery plate's picture (its Unit); the
        // radio shows which of its two melodies it switched to (Light on, Dot off).
        static void ButtonReactions(GameObject settings, GameObject scroll, DanceUIController dance)
        {
            settings.AddComponent<ButtonSelectReaction>().scaleAmount = 0.2f;
            foreach (var plate in scroll.GetComponentsInChildren<GalleryPlateController>(true))
            {
                var hover = plate.gameObject.AddComponent<ButtonSelectReaction2>();
                hover.scaleObjects = new List<GameObject> { plate.transform.Find("Unit").gameObject };
                hover.scaleAmount = 0.2f;
            }
            var toggle = dance.radio.AddComponent<ButtonToggleReaction>();
            toggle.objOn = dance.radio.transform.Find("Light").gameObject;
            toggle.objOff = dance.radio.transform.Find("Dot").gameObject;
        }

        // The drawing screen's buttons as a sprite GUI whose camera sees them as the UI camera does (a pixel is twice
        // the size CameraSizeToUIView gives it over Screen.height): the random-colour wheel spins (swirl) and squashes
        // (wobble) when pressed.
        static void DrawingSpriteGUI(DrawingUIController drawingUI)
        {
            var gui = Child(drawingUI.transform.parent.gameObject, "DrawingGUI", new Vector3(0f, 0f, -10f));
            gui.transform.localScale = Vector3.one * (2f * MgCommonUtils.CalcCamSizeToUIView(GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>()) / Screen.height);
            gui.AddComponent<SpriteGUIController>().root_container = drawingUI.transform;
            var wheel = drawingUI.randomBtn.AddComponent<SpriteGUIWidget>();
            wheel.CollisionMode = SpriteGUIWidget.CollisionModes.Geometry;
            wheel.NonmeshBounds = new Bounds(Vector3.zero, ScreenToDesign); // its collider's size
            wheel.NormalizationUnitX = wheel.NormalizationUnitY = SpriteGUIWidget.CoordinateUnits.Self;
            wheel.gameObject.AddComponent<WidgetWobbleReaction>();
            wheel.gameObject.AddComponent<WidgetSwirlReaction>();
        }
    }
}
