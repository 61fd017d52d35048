/*
 * Which of the two thumbsticks a nudge came from.
 */
namespace Shared.Gamepad
{
    public enum Stick
    {
        Left,
        Right
    }
}
