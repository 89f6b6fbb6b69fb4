// Stand-in for Unity's Transform: the hierarchy and local/world position, rotation and scale with real matrix maths.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        private Vector3 m_LocalPosition;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Vector3 m_LocalScale = Vector3.one;

        protected Transform()
        {
        }

        public bool hasChanged { get; set; } = true;

        private void Changed()
        {
            hasChanged = true;
        }

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set
            {
                m_LocalPosition = value;
                Changed();
            }
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set
            {
                m_LocalRotation = Quaternion.Normalize(value);
                Changed();
            }
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set
            {
                m_LocalScale = value;
                Changed();
            }
        }

        public Vector3 localEulerAngles
        {
            get => m_LocalRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        /// <summary>
        /// Multiplies scales axis by axis, ignoring rotation; Unity derives lossy scale from the
        /// world matrix, so results differ under a rotated child of a non-uniformly scaled parent.
        /// </summary>
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 right
        {
            get => rotation * Vector3.right;
            set => rotation = Quaternion.FromToRotation(Vector3.right, value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null)
                {
                    t = t.m_Parent;
                }
                return t;
            }
        }

        public int childCount => m_Children.Count;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_Parent) || m_Destroyed)
            {
                return;
            }
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("Cannot make a GameObject a child of itself or of one of its children.");
                return;
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            SceneManagement.SceneData oldScene = root.m_GameObject.m_Scene;
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            m_Parent = parent;
            if (parent != null)
            {
                parent.m_Children.Add(this);
            }
            else
            {
                m_GameObject.m_Scene = oldScene;
            }
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(
                    parentScale.x != 0f ? worldScale.x / parentScale.x : worldScale.x,
                    parentScale.y != 0f ? worldScale.y / parentScale.y : worldScale.y,
                    parentScale.z != 0f ? worldScale.z / parentScale.z : worldScale.z);
            }
            Changed();
            EngineLoop.RefreshActive(m_GameObject);
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return m_Children[index];
        }

        public Transform Find(string n)
        {
            if (n == null)
            {
                return null;
            }
            if (n.Length == 0)
            {
                return this;
            }
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current.m_Children)
                {
                    if (child.m_GameObject.m_Name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        [Obsolete("FindChild has been deprecated. Use Find instead (UnityUpgradable) -> Find([mscorlib] System.String)", false)]
        public Transform FindChild(string n) => Find(n);

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
            {
                if (ReferenceEquals(t, parent))
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerator GetEnumerator() => new Enumerator(this);

        private sealed class Enumerator : IEnumerator
        {
            private readonly Transform outer;
            private int currentIndex = -1;

            internal Enumerator(Transform outer)
            {
                this.outer = outer;
            }

            public object Current => outer.GetChild(currentIndex);

            public bool MoveNext() => ++currentIndex < outer.childCount;

            public void Reset() => currentIndex = -1;
        }

        public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void LookAt(Transform target) => LookAt(target, Vector3.up);

        public void LookAt(Transform target, Vector3 worldUp)
        {
            if (target != null)
            {
                LookAt(target.position, worldUp);
            }
        }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 forward = worldPosition - position;
            if (forward.sqrMagnitude > 1e-12f)
            {
                rotation = Quaternion.LookRotation(forward, worldUp);
            }
        }

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion eulerRot = Quaternion.Euler(eulers.x, eulers.y, eulers.z);
            if (relativeTo == Space.Self)
            {
                localRotation = localRotation * eulerRot;
            }
            else
            {
                rotation = eulerRot * rotation;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Vector3 worldAxis = relativeTo == Space.Self ? TransformDirection(axis) : axis;
            rotation = Quaternion.AngleAxis(angle, worldAxis) * rotation;
        }

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
    }
}
