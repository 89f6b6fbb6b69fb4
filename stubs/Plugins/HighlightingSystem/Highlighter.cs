// Stand-in for Highlighting System's Highlighter: keeps the glow mode and colours asked for; draws nothing.
using UnityEngine;

namespace HighlightingSystem
{
    public class Highlighter : MonoBehaviour
    {
        private Color constantColor;
        private Color flashingColorMin;
        private Color flashingColorMax;
        private float flashingFrequency;

        public bool IsConstant { get; private set; }

        public bool IsFlashing { get; private set; }

        public Color GlowColor => IsFlashing ? flashingColorMin : constantColor;

        public void ConstantOn(Color color, float time = 0.25f)
        {
            constantColor = color;
            IsConstant = true;
        }

        public void ConstantOnImmediate(Color color)
        {
            constantColor = color;
            IsConstant = true;
        }

        public void ConstantOffImmediate()
        {
            IsConstant = false;
        }

        public void ConstantParams(Color color)
        {
            constantColor = color;
        }

        public void FlashingOn(Color color1, Color color2, float freq)
        {
            FlashingParams(color1, color2, freq);
            IsFlashing = true;
        }

        public void FlashingOff()
        {
            IsFlashing = false;
        }

        public void FlashingParams(Color color1, Color color2, float freq)
        {
            flashingColorMin = color1;
            flashingColorMax = color2;
            flashingFrequency = freq;
        }
    }
}
