// Stand-in for Unity's Animator, legacy Animation and their helpers: parameters, played states and clip settings are kept and read back; nothing is animated.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int fullPathHash, int shortNameHash, float normalizedTime, float speed)
        {
            this.fullPathHash = fullPathHash;
            this.shortNameHash = shortNameHash;
            this.normalizedTime = normalizedTime;
            this.speed = speed;
        }

        public int fullPathHash { get; }
        public int shortNameHash { get; }
        public int nameHash => fullPathHash;
        public float normalizedTime { get; }
        public float speed { get; }
        public bool IsName(string name) => Animator.StringToHash(name) == fullPathHash || Animator.StringToHash(name) == shortNameHash;
    }

    public class Animator : Behaviour
    {
        private Dictionary<int, object> parameters = new Dictionary<int, object>();
        private Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        private Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();

        public float speed { get; set; } = 1f;
        public AnimatorCullingMode cullingMode { get; set; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public int layerCount => runtimeAnimatorController != null ? 1 : 0;

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        private T Get<T>(int id) => parameters.TryGetValue(id, out object v) && v is T t ? t : default;
        private void Set(int id, object value) => parameters[id] = value;

        public void SetBool(string name, bool value) => Set(StringToHash(name), value);
        public void SetBool(int id, bool value) => Set(id, value);
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetFloat(string name, float value) => Set(StringToHash(name), value);
        public void SetFloat(int id, float value) => Set(id, value);
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetInteger(string name, int value) => Set(StringToHash(name), value);
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        /// <summary>
        /// A trigger set here stays true until it is overwritten; Unity clears a trigger once a
        /// transition consumes it.
        /// </summary>
        public void SetTrigger(string name) => Set(StringToHash(name), true);

        public float GetLayerWeight(int layerIndex) => layerWeights.TryGetValue(layerIndex, out float w) ? w : layerIndex == 0 ? 1f : 0f;
        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;

        /// <summary>
        /// Any stateID counts as present in a valid layer, unlike Unity, which checks that the
        /// controller has that state.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) => layerIndex >= 0 && layerIndex < layerCount;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => states.TryGetValue(layerIndex, out AnimatorStateInfo info) ? info : default;

        private void Enter(int fullPathHash, int shortNameHash, int layer, float normalizedTime)
        {
            // The stored normalized time never advances here, while Unity's grows as the state
            // plays.
            states[Mathf.Max(0, layer)] =
                new AnimatorStateInfo(fullPathHash, shortNameHash, float.IsInfinity(normalizedTime) ? 0f : normalizedTime, speed);
        }

        private void Enter(string stateName, int layer, float normalizedTime)
        {
            int dot = stateName.LastIndexOf('.');
            if (dot >= 0)
                Enter(StringToHash(stateName), StringToHash(stateName.Substring(dot + 1)), layer, normalizedTime);
            else
                Enter(StringToHash("Base Layer." + stateName), StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Enter(stateName, layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => Enter(stateNameHash, stateNameHash, layer, normalizedTime);
        /// <summary>
        /// Switches to the state at once with no blend, unlike Unity, which transitions over the
        /// given duration.
        /// </summary>
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) => Enter(stateHashName, stateHashName, layer, normalizedTimeOffset);
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class AnimationClip : Object
    {
        public AnimationClip() { name = ""; }
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
            wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
        }

        public AnimationClip clip { get; }
        public string name { get; }
        public bool enabled { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float length => clip != null ? clip.length : 0f;
    }

    public class Animation : Behaviour
    {
        [SerializeField] private AnimationClip[] m_Clips = new AnimationClip[0];
        [SerializeField] private string[] m_Names = new string[0];
        private List<AnimationState> states;

        public AnimationClip clip { get; set; }

        private List<AnimationState> States => states ??= m_Clips.Zip(m_Names, (c, n) => new AnimationState(c, n)).ToList();

        public AnimationState this[string name] => States.FirstOrDefault(s => s.name == name);

        public bool Play() => clip != null && Play(clip.name);

        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
                return false;
            foreach (AnimationState s in States)
                s.enabled = s == state;
            return true;
        }
    }
}
