// Part of the Unity engine stand-in: replaces UnityEngine.GL, Graphics, Gizmos and SystemInfo (drawing calls draw nothing; clears and plain copies touch real pixels).
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    // Immediate-mode drawing draws nothing; the matrix stack and Begin/End pairing are checked as Unity does.
    public static class GL
    {
        public const int QUADS = 7;

        static int s_Pushed;
        static int s_Mode = -1;

        public static void PushMatrix()
        {
            s_Pushed++;
        }

        public static void PopMatrix()
        {
            if (s_Pushed == 0)
            {
                Debug.LogError("Matrix stack empty: more GL.PopMatrix calls than GL.PushMatrix.");
                return;
            }
            s_Pushed--;
        }

        public static void LoadOrtho()
        {
        }

        public static void Begin(int mode)
        {
            s_Mode = mode;
        }

        public static void End()
        {
            if (s_Mode < 0)
            {
                Debug.LogError("GL.End requires a GL.Begin.");
            }
            s_Mode = -1;
        }

        public static void Vertex(Vector3 v)
        {
        }

        public static void Vertex3(float x, float y, float z)
        {
        }

        public static void TexCoord2(float x, float y)
        {
        }

        // Clears the active render texture's pixels (the screen has none to keep).
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            var rt = RenderTexture.active;
            if (clearColor && !(rt is null))
            {
                rt.Pixels.Fill(backgroundColor);
            }
        }

        internal static void Reset()
        {
            s_Pushed = 0;
            s_Mode = -1;
        }
    }

    public static class Graphics
    {
        // The destination becomes the active target. Without a material the source pixels are copied (scaled to the
        // destination); a material's shader cannot run here, so the destination then stays as it was.
        public static void Blit(Texture source, RenderTexture dest)
        {
            Blit(source, dest, null, -1);
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            RenderTexture.active = dest;
            if (mat is null && !(source is null) && !(dest is null) && !ReferenceEquals(source, dest) && !source.destroyed)
            {
                Texture.CopyScaled(source, dest);
            }
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
            if (mesh is null)
            {
                throw new ArgumentNullException("mesh");
            }
        }
    }

    // Gizmos are drawn only in the editor's scene view: the state is kept, shapes are not drawn.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    // The machine the stand-in runs on; graphics answers are those of Unity's null (no-graphics) device.
    public static class SystemInfo
    {
        static string s_Id;

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_Id == null)
                {
                    var bytes = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    s_Id = Convert.ToHexString(bytes).ToLowerInvariant();
                }
                return s_Id;
            }
        }

        public static string deviceModel
        {
            get { return Environment.MachineName; }
        }

        public static string operatingSystem
        {
            // Android's player names its API level ("Android OS 9 / API-28 (...)"), as a phone would.
            get { return Application.platform == RuntimePlatform.Android ? "Android OS 9 / API-28 (stand-in)" : RuntimeInformation.OSDescription; }
        }

        public static string processorType
        {
            get { return RuntimeInformation.ProcessArchitecture.ToString(); }
        }

        public static int systemMemorySize
        {
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }

        public static string graphicsDeviceName
        {
            get { return "Null Device"; }
        }

        public static string graphicsDeviceVersion
        {
            get { return "NULL 1.0 [1.0]"; }
        }

        public static int graphicsMemorySize
        {
            get { return 0; }
        }

        public static bool supportsImageEffects
        {
            get { return true; }
        }
    }
}
