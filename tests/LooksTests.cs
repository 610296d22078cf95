/*
 * Checks how the main scene is drawn: rounded plate backs and the shader's global light vector,
 * the bubble animation's vertex colours through a burst, the gallery frame's border radius and
 * blur, the dance screen's glow render texture and backdrop, and a PNG screenshot. Each test loads
 * the main scene and runs two frames before reading meshes, materials and shader globals.
 */
using System.IO;
using System.Linq;
using Beldero.Utils;
using UnityEngine;
using Xunit;

// The Main scene's graphics helpers as the start screen, the dance screen and the camera hold them.
public class LooksTests : EngineTest
{
    [Fact]
    public void PlatesShowRoundedBacksAndTheirBubblesFadeAsTheyBurstUnderTheSceneLight()
    {
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(2);
        var back = GameObject.Find("Plate_LISA").transform.Find("Back");
        Assert.Equal(2.6f, back.GetComponent<MeshFilter>().sharedMesh.bounds.size.x, 3);
        Assert.Equal(0.4f, back.GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_BorderRadius"));
        Assert.Equal(new Vector4(0f, 3f, -5f, 0.01f), Shader.globals.GetVector(Shader.PropertyToID("_LightPosSize")));

        var bubbles = Player.Scenes.Characters.Select(c => GameObject.Find("Plate_" + c).transform.Find("Unit/Bubbles").GetComponent<Animation>()).ToArray();
        Animation burst = null;
        // Frames run until one plate's bubbles play the explosion clip, capped at 4 seconds of
        // game time; if none starts, burst stays null and the checks below fail.
        while (burst == null && Time.time < 4f)
        {
            Host.RunFrames(1);
            burst = bubbles.FirstOrDefault(a => a.IsPlaying("Bubbles-explosion"));
        }
        Host.RunSeconds(0.25f);
        var mesh = burst.GetComponent<MeshFilter>().sharedMesh;
        // A quarter second into the burst every vertex alpha lies between 0.3 and 0.7; half a
        // second later the idle clip plays and all colours are back to (0.6, 0.8, 1, 1).
        Assert.All(mesh.colors, c => Assert.InRange(c.a, 0.3f, 0.7f));
        Host.RunSeconds(0.5f);
        Assert.True(burst.IsPlaying("anim-Bubbles"));
        Assert.All(mesh.colors, c => Assert.Equal(new Color(0.6f, 0.8f, 1f, 1f), c));
    }

    // The gallery's scroll view is a rounded frame in its world-space canvas, its edge softened by one pixel of the main camera.
    [Fact]
    public void GalleryScrollViewIsARoundedFrameWithAOnePixelEdge()
    {
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(2);
        var frame = GalleryController.Instance.scrollView.GetComponent<RoundRectGraphic>().materialForRendering;
        Assert.Equal(0.4f, frame.GetFloat("_BorderRadius"));
        // The blur is one screen pixel in world units, 2 × orthographicSize / Screen.height; for
        // example size 5 on 720 pixels gives about 0.0139.
        Assert.Equal(2f * Camera.main.orthographicSize / Screen.height, frame.GetFloat("_BorderBlur"), 4);
    }

    [Fact]
    public void TheDanceScreenGlowsAndItsDancerCastsAShadowOnTheBackdrop()
    {
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(2);
        Tap(Camera.main, GameObject.Find("Plate_LOSHADKA"));
        Host.RunFrames(3);

        var glow = GameObject.Find("Glow").GetComponent<MeshRenderer>().sharedMaterial;
        var rt = Assert.IsType<RenderTexture>(glow.mainTexture);
        // The glow texture has the 1280 by 720 size of the screen.
        Assert.Equal(1280, rt.width);
        Assert.Equal(720, rt.height);
        Assert.Equal(Color.white, glow.color);
        var backdrop = GameObject.Find("Backdrop");
        Assert.True(backdrop.GetComponent<MeshRenderer>().enabled);
        Assert.NotNull(backdrop.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
        Assert.Equal(Vector3.zero, GameObject.Find("Scenario_LOSHADKA").transform.Find("LOSHADKA").position);
    }

    [Fact]
    public void TheMainCameraWritesAPngOfTheScreen()
    {
        Host.LoadScene(Player.Scenes.MainScene);
        Host.RunFrames(2);
        string path = Path.Combine(DataDir, "shots", "frame.png");
        Camera.main.GetComponent<Screenshotter>().GrabFrame(path, true); // its caller: nothing in the code grabs a frame
        Host.RunFrames(2);

        var tex = new Texture2D(2, 2);
        // LoadImage resizes the 2 by 2 texture to the decoded PNG, so its width and height are the
        // file's.
        Assert.True(tex.LoadImage(File.ReadAllBytes(path)));
        Assert.Equal(1280, tex.width);
        Assert.Equal(720, tex.height);
    }
}
