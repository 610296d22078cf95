using UnityEngine;

namespace Player
{
    // Scene components placed in the Main scene: the picture's frame animation, the language menu's flags, the settings form's links and the rate
    // view's review buttons.
    public static partial class Scenes
    {
        // The drawing's frame animation: its clip "Picture-frames" steps BnAnimReplaceTextures' frame index through two
        // blank frames and back to the picture's own texture; ContourFrameAnim shows each frame in the picture's
        // average colour (its material's tint). The drawing scenario plays it when the picture is shown.
        static void FrameAnim(GameObject picture)
        {
            picture.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default")) { mainTexture = new Texture2D(4, 4), color = Color.white };
            picture.AddComponent<Beldero.Anim.BnAnimReplaceTextures>().textures = new Texture[] { new Texture2D(4, 4), new Texture2D(4, 4) };
            picture.AddComponent<ContourFrameAnim>();
            var frames = new AnimationClip { name = "Picture-frames" };
            frames.SetCurve("", typeof(Beldero.Anim.BnAnimReplaceTextures), "activeTextureIndex", AnimationCurve.Linear(0f, 0f, 1.5f, 3f));
            AddAnimation(picture, frames);
        }

        // The language menu's FlagOnOff: the current language (name, flag) and the choice of languages (back, name,
        // flag), whose flags the remote setting FlagShow shows; without them the choices move to x 90.
        static void LangFlags(GameObject menu)
        {
            var flags = menu.AddComponent<FlagOnOff>();
            flags.langActive = Child(menu, "LangActive");
            flags.langSelection = Child(menu, "LangSelection");
            foreach (var lang in new[] { "en", "ru" })
            {
                var active = Child(flags.langActive, "Active_" + lang);
                var choice = Child(flags.langSelection, "Choice_" + lang);
                Child(choice, "Back");
                foreach (var item in new[] { active, choice })
                {
                    Child(item, "Name");
                    Child(item, "Flag");
                }
            }
        }

        // The settings form's links, each behind the parental gate: the home page, a support mail and the privacy page.
        static void SettingsLinks(GameObject form)
        {
            ViewButton<UrlHomeButton>(form, "HomePage", new Vector3(-2f, -2f, -3f)).widgetSettings.parentalGate = true;
            ViewButton<SupportButton>(form, "Support", new Vector3(0f, -2f, -3f)).widgetSettings.parentalGate = true;
            var privacy = ViewButton<UriOpenButton>(form, "Privacy", new Vector3(2f, -2f, -3f));
            privacy.widgetSettings.parentalGate = true;
            privacy.defaultUri = "http://home.example/privacy";
        }

        // The rate view's review buttons: the store review page behind the parental gate (ReviewButton), and the review
        // request whose gate the remote setting RateType 2 drops (ReviewButtonIOS, which then says Rate_App_Close).
        static void RateButtons(GameObject rateView)
        {
            ViewButton<ReviewButton>(rateView, "Review", new Vector3(-2f, -2f, -1f)).widgetSettings.parentalGate = true;
            ViewButton<ReviewButtonIOS>(rateView, "ReviewIOS", new Vector3(2f, -2f, -1f));
        }
    }
}
