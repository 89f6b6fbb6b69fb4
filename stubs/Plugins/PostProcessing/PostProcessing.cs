// Stand-in for Unity's Post Processing Stack v1 (behaviour, profile, the models the files use): keeps settings; renders nothing.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public AmbientOcclusionModel ambientOcclusion = new AmbientOcclusionModel();
        public ColorGradingModel colorGrading = new ColorGradingModel();
    }

    public abstract class PostProcessingModel
    {
        public bool enabled { get; set; }
    }

    public class AmbientOcclusionModel : PostProcessingModel
    {
    }

    public class ColorGradingModel : PostProcessingModel
    {
        public struct BasicSettings
        {
            public float saturation;
        }

        public struct Settings
        {
            public BasicSettings basic;
        }

        public Settings settings { get; set; } = new Settings { basic = new BasicSettings { saturation = 1f } };
    }
}
