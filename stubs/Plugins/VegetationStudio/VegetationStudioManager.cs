// Stand-in for Vegetation Studio's VegetationStudioManager: keeps the camera vegetation is drawn for; draws nothing.
using UnityEngine;

namespace AwesomeTechnologies.VegetationStudio
{
    public class VegetationStudioManager : MonoBehaviour
    {
        public static Camera CurrentCamera { get; private set; }

        public static void SetCamera(Camera camera)
        {
            CurrentCamera = camera;
        }
    }
}
