namespace MirzaBeig.ParticleSystems.Demos
{
    // Type of Camera transform to shake.

    public enum CameraShakeTarget
    {
        /// <summary>
        /// Selects whether the shake moves the camera's position or its rotation.
        /// </summary>
        Position,
        Rotation
    }
}
