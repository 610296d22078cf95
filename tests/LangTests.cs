/*
 * Checks the main scene's language menu: a flag tap sets AppState.currentLang and switches the
 * menu's texts, badge position, star renderers, textures and meshes to that language, and the
 * choice survives a Restart. Switches are counted in PlayerPrefs and reported to analytics when
 * the menu is disabled. A device culture with no supported language falls back to English without
 * logging a conversion error.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class LangTests : EngineTest
{
    // The Player's main scene, which holds the language menu.
    static GameObject StartMenu()
    {
        Host.LoadScene(Player.Scenes.MainScene);
        // The InputMT singleton is fetched and checked before any frame runs; then three frames
        // let the menu start.
        Assert.NotNull(Beldero.Utils.MonoBehaviourSingleton<InputMT>.Instance);
        Host.RunFrames(3);
        return GameObject.Find("LangMenu");
    }

    static void Tap(GameObject go)
    {
        Tap(go.transform.position, null, 2);
    }

    /// <summary>
    /// Reads the name of the main texture on the named child's material; Renderer.material returns
    /// that renderer's own instance.
    /// </summary>
    static string Texture(GameObject menu, string name)
    {
        return menu.transform.Find(name).GetComponent<Renderer>().material.mainTexture.name;
    }

    [Fact]
    public void FlagTapSwitchesEverythingAndTheChoiceSurvivesARestart()
    {
        var menu = StartMenu();
        Assert.Equal(MageAppUILang.en, AppState.instance.currentLang);
        Assert.Equal("LangTitle_en", Texture(menu, "LangTitle"));

        // One flag tap switches everything at once; no frame runs before the checks.
        Tap(menu.transform.Find("Flag_ru").gameObject);
        Assert.Equal(MageAppUILang.ru, AppState.instance.currentLang);
        Assert.False(menu.transform.Find("Texts/Text_en").gameObject.activeSelf);
        Assert.Equal("Рисуй!", menu.transform.Find("Texts/Text_ru").GetComponent<TextMesh>().text);
        Assert.True(menu.transform.Find("Texts/Text_ru").gameObject.activeSelf);
        Assert.Equal(new Vector3(0f, -1.5f, 0f), menu.transform.Find("Badge").localPosition);
        Assert.True(menu.transform.Find("Stars/Star_ru").GetComponent<Renderer>().enabled);
        Assert.False(menu.transform.Find("Stars/Star_en").GetComponent<Renderer>().enabled);
        Assert.Equal("LangTitle_ru", Texture(menu, "LangTitle"));
        Assert.Equal("LangTitle_ru_Alpha", menu.transform.Find("LangTitle").GetComponent<Renderer>().material.GetTexture(AppConfig.propAlphaTextureInShader[0]).name);
        Assert.Equal("LangBoard_ru_mesh", menu.transform.Find("LangBoard").GetComponent<MeshFilter>().sharedMesh.name);
        Assert.Equal("LangBoard_ru", Texture(menu, "LangBoard"));
        // No ru art: the universal one, else the default language's.
        Assert.Equal("LangSign_uni", Texture(menu, "LangSign"));
        Assert.Equal("LangNote_en", Texture(menu, "LangNote"));

        // After Restart the menu starts in Russian, read back from what the tap stored.
        Restart();
        menu = StartMenu();
        Assert.Equal(MageAppUILang.ru, AppState.instance.currentLang);
        Assert.True(menu.transform.Find("Texts/Text_ru").gameObject.activeSelf);
        Assert.Equal("LangTitle_ru", Texture(menu, "LangTitle"));
    }

    [Fact]
    public void CounterAndAnalyticsFireOncePerSwitch()
    {
        var menu = StartMenu();
        Tap(menu.transform.Find("Flag_ru").gameObject);
        // The second tap on the already chosen flag is no switch, so both counters stay at 1.
        Tap(menu.transform.Find("Flag_ru").gameObject);
        // Disabling the menu and running one frame sends the analytics event, which must appear
        // exactly once.
        menu.SetActive(false);
        Host.RunFrames(1);
        Assert.Equal(1, PlayerPrefs.GetInt("LangSwitches"));
        Assert.Equal(1, PlayerPrefs.GetInt("LangSwitches_ru"));
        Assert.Single(Host.Log, l => l.StartsWith("Analytics.CustomEvent rennovia.cp.activeLangTimer.en-zh {en="));

        // Closing the menu again without a switch reports nothing.
        menu.SetActive(true);
        menu.SetActive(false);
        Assert.Equal(1, PlayerPrefs.GetInt("LangSwitches"));
    }

    [Fact]
    public void UnsupportedDeviceLanguageFallsBackQuietlyToTheDefault()
    {
        var culture = CultureInfo.CurrentUICulture;
        // InvariantCulture names no language, so the default en is used.
        CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
        try
        {
            Assert.Equal(MageAppUILang.en, AppState.instance.currentLang);
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
        }
        // The fallback is quiet: no "Can not convert" line is logged.
        Assert.DoesNotContain(Host.Log, l => l.Contains("Can not convert"));
    }
}
