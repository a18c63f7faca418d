namespace MirzaBeig.ParticleSystems.Demos
{
    // Built-in, preset amplitude-over-time animation functions.

    public enum CameraShakeAmplitudeCurve
    {
        /// <summary>
        /// The numbers name the fade-in/out variants; Constant keeps full amplitude throughout.
        /// </summary>
        Constant,
        FadeInOut25,
        FadeInOut50,
        FadeInOut75,
    }
}
