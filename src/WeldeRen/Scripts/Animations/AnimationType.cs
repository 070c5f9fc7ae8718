namespace WeldeRen.Scripts.Animations
{
    /// <summary>
    /// What an AnimationController builder animates, and in which direction.
    /// </summary>
    public enum AnimationType
    {
        DontAnimate,
        MoveOriginToTargetLocal,
        MoveTargetToOriginLocal,
        MoveOriginToTargetWorld,
        MoveTargetToOriginWorld,
        RotateOriginToTargetLocal,
        RotateTargetToOriginLocal,
        RotateOriginToTargetWorld,
        RotateTargetToOriginWorld,
        ScaleOriginToTarget,
        ScaleTargetToOrigin
    }
}
