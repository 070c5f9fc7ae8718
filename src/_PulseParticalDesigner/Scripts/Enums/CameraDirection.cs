namespace _PulseParticalDesigner.Scripts.Enums
{
    /// <summary>
    /// Quarter the orbital camera faces, in the order of a quarter turn each.
    /// </summary>
    public enum CameraDirection
    {
        Forward,
        Left,
        Back,
        Right
    }
}
