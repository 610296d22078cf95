/*
 * Builds the language menu: two flag buttons pick English or Russian, and children carry switchers
 * that swap texts, positions, renderers, textures and meshes by language. The root stays inactive
 * while children and settings are attached, and is switched on only at the end. LangChild makes
 * bare children at the parent's origin, and Quad adds a mesh and material to one.
 */
using System.Collections.Generic;
using RENNOVIA.Services.CrossPromotion;
using UnityEngine;

namespace Player
{
    // The language menu: a flag per language and the objects that follow the language (texts, objects, positions,
    // renderers, textures, meshes), as a scene would hold them.
    public static partial class Scenes
    {
        /// <summary>
        /// The caller gets the menu back already active; only en and ru are filled in anywhere
        /// below.
        /// </summary>
        public static GameObject BuildLangMenu()
        {
            var menu = new GameObject("LangMenu");
            menu.SetActive(false); // woken once filled, as a scene's objects are
            menu.transform.position = new Vector3(4f, 2f, 0f); // both flags on screen in the phone and the tablet framing
            menu.AddComponent<SendLangChangedEvent>();
            Button<SelectLangButton>(menu, "Flag_en", new Vector3(-0.6f, 0f, 0f), new Vector3(0.5f, 0.5f, 1f)).lang = MageAppUILang.en;
            Button<SelectLangButton>(menu, "Flag_ru", new Vector3(0.6f, 0f, 0f), new Vector3(0.5f, 0.5f, 1f)).lang = MageAppUILang.ru;

            var texts = LangChild(menu, "Texts");
            // Filled in the loop, so this map holds exactly one text object per language before
            // the switcher receives it.
            var objects = new Dictionary<MageAppUILang, GameObject>();
            foreach (var lang in new[] { MageAppUILang.en, MageAppUILang.ru })
            {
                var text = LangChild(texts, "Text_" + lang).AddComponent<TextMesh>();
                text.text = lang == MageAppUILang.en ? "Draw!" : "Рисуй!";
                objects[lang] = text.gameObject;
            }
            texts.AddComponent<ObjectLangSwitcher>().settings = new ObjectLangSwitcher.ObjectLangSwitcherSettings { langObjects = objects };

            // The badge's local position depends on the language: (0, -1, 0) for en, one half unit
            // lower for ru.
            LangChild(menu, "Badge").AddComponent<PositionLangSwitcher>().localPositions = new PositionLangSwitcher.PositionLangSwitcherSettings
            {
                positions = new Dictionary<MageAppUILang, Vector3> { { MageAppUILang.en, new Vector3(0f, -1f, 0f) }, { MageAppUILang.ru, new Vector3(0f, -1.5f, 0f) } }
            };

            var stars = LangChild(menu, "Stars");
            // Each language has its own star quad; the map says which quad's renderer belongs to
            // which language.
            stars.AddComponent<RendererLangSwitcher>().settings = new RendererLangSwitcher.RendererLangSwitcherSettings
            {
                activateRendererCurrLang = new Dictionary<MageAppUILang, GameObject> { { MageAppUILang.en, Quad(stars, "Star_en") }, { MageAppUILang.ru, Quad(stars, "Star_ru") } }
            };

            // These three quads get a TextureLangSwitcher with no settings assigned here.
            foreach (var name in new[] { "LangTitle", "LangSign", "LangNote" })
            {
                Quad(menu, name).AddComponent<TextureLangSwitcher>();
            }
            Quad(menu, "LangBoard").AddComponent<MeshLangSwitcher>();
            // Runs while the menu is still inactive, like every step above.
            LangFlags(menu);
            menu.SetActive(true);
            return menu;
        }

        /// <summary>
        /// Unlike Child it takes no position: with worldPositionStays false the new object stays at
        /// the parent's origin.
        /// </summary>
        static GameObject LangChild(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // A quad whose material has the alpha-texture slot the texture switchers fill.
        static GameObject Quad(GameObject parent, string name)
        {
            var go = LangChild(parent, name);
            go.AddComponent<MeshFilter>();
            var material = new Material(Shader.Find("Sprites/Default"));
            material.SetTexture(AppConfig.propAlphaTextureInShader[0], null);
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            return go;
        }
    }
}
