/*
 * Shared enumerations; TextAnimationType tells GameInformation how its text moves.
 */
public static class Enumerators
{
    public enum TextAnimationType
    {
        NONE,
        FLOATING
    }
}
