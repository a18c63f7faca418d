/// <summary>
/// Selects what content is attached to: nothing, the tracked target, or the camera.
/// </summary>
public enum AttachMode
{
    ATTACH_NONE,
    ATTACH_TARGET,
    ATTACH_CAMERA
}
