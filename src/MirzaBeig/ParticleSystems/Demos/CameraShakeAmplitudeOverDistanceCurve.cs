namespace MirzaBeig.ParticleSystems.Demos
{
    // Built-in, preset amplitude-over-distance animation functions.

    public enum CameraShakeAmplitudeOverDistanceCurve
    {
        /// <summary>
        /// Controls how shake strength varies with the distance from its source.
        /// </summary>
        Constant,
        LinearFadeIn,
        LinearFadeOut
    }
}
