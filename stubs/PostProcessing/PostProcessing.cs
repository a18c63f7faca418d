// Stand-in for Unity's Post Processing Stack: the camera's profile is kept, no image effect is drawn.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingProfile : Object
    {
    }

    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}
