// Stand-in for Highlighting System's HighlightingRenderer (camera component): keeps its blur settings; renders nothing.
using UnityEngine;

namespace HighlightingSystem
{
    public class HighlightingRenderer : MonoBehaviour
    {
        public int downsampleFactor = 4;
        public int iterations = 2;
        public float blurMinSpread = 0.65f;
        public float blurSpread = 0.25f;
        public float blurIntensity = 0.3f;
    }
}
