/*
 * Nudge directions: Up and Down come from Y, Left and Right from X.
 */
namespace Shared.Gamepad
{
    public enum StickDirection
    {
        Up,
        Down,
        Left,
        Right
    }
}
