// Stand-in for Runtime Transform Gizmos (RTEditor): object selection and the gizmo system as the files call them. No gizmo is drawn; the
// active one's handle is at the selection's centre on the screen, and a left-button drag from it moves the selection over a level plane
// under the pointer, turns it about the up axis or scales it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RTEditor
{
    public enum GizmoType
    {
        Translation,
        Rotation,
        Scale,
    }

    public abstract class Gizmo : MonoBehaviour
    {
        protected const float c_DegreesPerPixel = 0.5f;
        protected const float c_ScalePerPixel = 0.01f;
        private const float c_HandleRadius = 40f;

        private Transform[] targets;
        private Vector3[] startPositions;
        private Quaternion[] startRotations;
        private Vector3[] startScales;
        private Vector3 startMouse;
        private Vector3 startPoint;

        public bool IsReadyForObjectManipulation()
        {
            return targets != null || IsHovered();
        }

        private bool IsHovered()
        {
            Camera cam = Camera.main;
            if (cam == null || EditorGizmoSystem.Instance.ActiveGizmo != this)
            {
                return false;
            }
            Vector3 handle = cam.WorldToScreenPoint(Centre());
            return handle.z > 0f && Vector2.Distance(handle, Input.mousePosition) <= c_HandleRadius;
        }

        private static Vector3 Centre()
        {
            Vector3 sum = Vector3.zero;
            int count = 0;
            foreach (GameObject selected in EditorObjectSelection.Instance.SelectedGameObjects)
            {
                sum += selected.transform.position;
                count++;
            }
            return sum / count;
        }

        // Where the pointer's ray meets the level plane through the point the drag started from.
        private Vector3 PointerOnPlane(float _height)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            float distance = Mathf.Abs(ray.direction.y) > 0.0001f ? (_height - ray.origin.y) / ray.direction.y : -1f;
            return distance > 0f ? ray.origin + ray.direction * distance : startPoint;
        }

        private void Update()
        {
            if (targets != null && (!Input.GetMouseButton(0) || EditorGizmoSystem.Instance.ActiveGizmo != this || Camera.main == null))
            {
                targets = null;
            }
            else if (targets == null && Input.GetMouseButtonDown(0) && IsHovered())
            {
                targets = EditorObjectSelection.Instance.SelectedGameObjects.Select(g => g.transform).ToArray();
                startPositions = targets.Select(t => t.position).ToArray();
                startRotations = targets.Select(t => t.rotation).ToArray();
                startScales = targets.Select(t => t.localScale).ToArray();
                startMouse = Input.mousePosition;
                startPoint = Centre();
            }
            else if (targets != null)
            {
                Vector3 moved = PointerOnPlane(startPoint.y) - startPoint;
                float dragX = Input.mousePosition.x - startMouse.x;
                for (int i = 0; i < targets.Length; i++)
                {
                    if (targets[i] != null)
                    {
                        Manipulate(targets[i], startPositions[i], startRotations[i], startScales[i], moved, dragX);
                    }
                }
            }
        }

        protected abstract void Manipulate(Transform _target, Vector3 _position, Quaternion _rotation, Vector3 _scale, Vector3 _moved, float _dragX);
    }

    public class TranslationGizmo : Gizmo
    {
        protected override void Manipulate(Transform _target, Vector3 _position, Quaternion _rotation, Vector3 _scale, Vector3 _moved, float _dragX)
        {
            _target.position = _position + _moved;
        }
    }

    public class RotationGizmo : Gizmo
    {
        protected override void Manipulate(Transform _target, Vector3 _position, Quaternion _rotation, Vector3 _scale, Vector3 _moved, float _dragX)
        {
            _target.rotation = Quaternion.AngleAxis(_dragX * c_DegreesPerPixel, Vector3.up) * _rotation;
        }
    }

    public class ScaleGizmo : Gizmo
    {
        protected override void Manipulate(Transform _target, Vector3 _position, Quaternion _rotation, Vector3 _scale, Vector3 _moved, float _dragX)
        {
            _target.localScale = _scale * Mathf.Max(0.05f, 1f + _dragX * c_ScalePerPixel);
        }
    }

    public class EditorObjectSelection : MonoBehaviour
    {
        private static EditorObjectSelection instance;
        private readonly HashSet<GameObject> selected = new HashSet<GameObject>();

        public static EditorObjectSelection Instance => Find(ref instance, "(RTEditor) Object Selection");

        public int NumberOfSelectedObjects
        {
            get
            {
                selected.RemoveWhere(g => g == null);
                return selected.Count;
            }
        }

        public HashSet<GameObject> SelectedGameObjects => new HashSet<GameObject>(selected);

        public void SelectGameObject(GameObject gameObj)
        {
            if (gameObj != null)
            {
                selected.Add(gameObj);
            }
        }

        public void DeselectGameObject(GameObject gameObj)
        {
            selected.Remove(gameObj);
        }

        internal static T Find<T>(ref T cached, string name) where T : MonoBehaviour
        {
            if (cached == null)
            {
                cached = Object.FindObjectOfType<T>();
                if (cached == null)
                {
                    cached = new GameObject(name).AddComponent<T>();
                }
            }
            return cached;
        }
    }

    public class EditorGizmoSystem : MonoBehaviour
    {
        private static EditorGizmoSystem instance;
        private bool gizmosOn;
        private GizmoType activeGizmoType = GizmoType.Translation;

        public TranslationGizmo TranslationGizmo;
        public RotationGizmo RotationGizmo;
        public ScaleGizmo ScaleGizmo;

        public static EditorGizmoSystem Instance => EditorObjectSelection.Find(ref instance, "(RTEditor) Gizmo System");

        private void Awake()
        {
            if (TranslationGizmo == null)
            {
                TranslationGizmo = new GameObject("Translation Gizmo").AddComponent<TranslationGizmo>();
            }
            if (RotationGizmo == null)
            {
                RotationGizmo = new GameObject("Rotation Gizmo").AddComponent<RotationGizmo>();
            }
            if (ScaleGizmo == null)
            {
                ScaleGizmo = new GameObject("Scale Gizmo").AddComponent<ScaleGizmo>();
            }
        }

        public GizmoType ActiveGizmoType
        {
            get { return activeGizmoType; }
            set
            {
                activeGizmoType = value;
                gizmosOn = true;
            }
        }

        public Gizmo ActiveGizmo
        {
            get
            {
                if (!gizmosOn || EditorObjectSelection.Instance.NumberOfSelectedObjects == 0)
                {
                    return null;
                }
                switch (activeGizmoType)
                {
                    case GizmoType.Rotation:
                        return RotationGizmo;
                    case GizmoType.Scale:
                        return ScaleGizmo;
                    default:
                        return TranslationGizmo;
                }
            }
        }

        public void TurnOffGizmos()
        {
            gizmosOn = false;
        }
    }

    public class ObjectSelectionChangedMessage
    {
        /// <summary>
        /// Empty in this stub, so no listener hears of a selection change, whereas the package
        /// delivers the message to each registered listener.
        /// </summary>
        public static void SendToInterestedListeners()
        {
        }
    }
}
