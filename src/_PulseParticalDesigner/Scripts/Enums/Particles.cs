namespace _PulseParticalDesigner.Scripts.Enums
{
    /// <summary>
    /// Particle sprites a layer can show; each name matches an image under
    /// Resources/Images/Particles/Upscaled.
    /// </summary>
    public enum Particles
    {
        nothing,
        Off,
        Sparkle,
        FireLevelTwo,
        LightLevelThree
    }
}
