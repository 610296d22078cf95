// Stand-in for the Unity engine: LayerMask (32 layers; Unity's built-in layer names, others set by the host).
namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] layerNames = CreateBuiltInNames();

        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        private static string[] CreateBuiltInNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }

        // For the host: names a user layer (8..31 in Unity's project settings).
        internal static void SetLayerName(int layer, string name)
        {
            layerNames[layer] = string.IsNullOrEmpty(name) ? null : name;
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < 32 ? layerNames[layer] ?? "" : "";
        }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++)
            {
                if (layerNames[i] != null && layerNames[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            // A null array throws NullReferenceException here when the loop starts, whereas Unity
            // checks the argument first and throws ArgumentNullException.
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
