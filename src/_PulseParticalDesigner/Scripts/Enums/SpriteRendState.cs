namespace _PulseParticalDesigner.Scripts.Enums
{
    /// <summary>
    /// How a layer's sprite shows for onion skinning: on the current frame, on the previous one, or not.
    /// </summary>
    public enum SpriteRendState
    {
        NONE,
        CURRENT,
        PREVIOUS,
        OFF
    }
}
