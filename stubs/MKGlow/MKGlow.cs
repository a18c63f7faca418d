// Stand-in for the MK Glow Free camera effect: only whether it is enabled is kept, no glow is drawn.
namespace MK.Glow
{
    public class MKGlowFree : UnityEngine.MonoBehaviour
    {
    }
}
