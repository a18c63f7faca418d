namespace MK.Glow
{
    /// <summary>
    /// Selective applies glow to chosen objects only; Fullscreen applies it to the whole image.
    /// </summary>
    public enum GlowType
    {
        Selective,
        Fullscreen
    }
}
