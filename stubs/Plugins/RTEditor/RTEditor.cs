// Stand-in for Runtime Transform Gizmos (RTEditor): object selection and the gizmo system as the files call them; no gizmo is drawn or dragged.
using System.Collections.Generic;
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
        public bool IsReadyForObjectManipulation()
        {
            return false;
        }
    }

    public class TranslationGizmo : Gizmo
    {
    }

    public class RotationGizmo : Gizmo
    {
    }

    public class ScaleGizmo : Gizmo
    {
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
        public static void SendToInterestedListeners()
        {
        }
    }
}
