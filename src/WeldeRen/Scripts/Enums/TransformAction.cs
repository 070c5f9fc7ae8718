namespace WeldeRen.Scripts.Enums
{
    /// <summary>
    /// The single step an AnimationTransform takes each time it is stepped.
    /// </summary>
    public enum TransformAction
    {
        ScaleTransform,
        MoveTransformLocal,
        MoveTransformWorld,
        RotateTransformLocal,
        RotateTransformWorld
    }
}
