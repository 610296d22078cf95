// Part of the Unity engine stand-in: replaces UnityEngine.Screen (size and dpi set by the host).
namespace UnityEngine
{
    public static class Screen
    {
        internal static int m_Width = 1280;
        internal static int m_Height = 720;
        internal static float m_Dpi = 160f;

        public static int width
        {
            get { return m_Width; }
        }

        public static int height
        {
            get { return m_Height; }
        }

        public static float dpi
        {
            get { return m_Dpi; }
        }

        internal static void Reset()
        {
            m_Width = 1280;
            m_Height = 720;
            m_Dpi = 160f;
        }
    }
}
