// Stand-in for Unity's LayerMask: Unity's built-in layers, the layer names the client asks for (user layers from 8), and any the host sets.
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct LayerMask
    {
        private int m_Mask;

        internal static readonly string[] s_Names = new string[32];

        static LayerMask()
        {
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
            string[] clientLayers = { "NGUI", "Terrain", "MinimapBuildings", "MinimapIgnore", "MinimapInclude", "TransparencyCollider" };
            for (int i = 0; i < clientLayers.Length; i++)
            {
                s_Names[8 + i] = clientLayers[i];
            }
        }

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++)
            {
                if (s_Names[i] != null && s_Names[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
