// Stand-in for Unity's AnimationCurve and Keyframe: keys evaluated with Hermite tangents, clamped at the ends.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public partial struct Keyframe
    {
        private float m_Time;
        private float m_Value;
        private float m_InTangent;
        private float m_OutTangent;

        public Keyframe(float time, float value)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = 0f;
            m_OutTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }

    [Serializable]
    public partial class AnimationCurve
    {
        private List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys)
        {
            if (keys != null)
            {
                this.keys = keys;
            }
        }

        public AnimationCurve()
        {
        }

        public Keyframe[] keys
        {
            get => m_Keys.ToArray();
            set
            {
                m_Keys = new List<Keyframe>(value ?? new Keyframe[0]);
                m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => m_Keys.Count;

        /// <summary>
        /// Outside the key range this always returns the first or last key's value. Unity instead
        /// follows preWrapMode and postWrapMode and also honours tangent weights; neither is
        /// modelled here.
        /// </summary>
        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0)
            {
                return 0f;
            }
            if (n == 1 || time <= m_Keys[0].time)
            {
                return m_Keys[0].value;
            }
            if (time >= m_Keys[n - 1].time)
            {
                return m_Keys[n - 1].value;
            }
            int i = 0;
            while (i < n - 2 && time >= m_Keys[i + 1].time)
            {
                i++;
            }
            Keyframe k0 = m_Keys[i];
            Keyframe k1 = m_Keys[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f)
            {
                return k1.value;
            }
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float t = (time - k0.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * k0.outTangent * dt + h01 * k1.value + h11 * k1.inTangent * dt;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }
    }
}
