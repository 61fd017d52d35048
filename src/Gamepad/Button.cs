/*
 * Controller buttons in SDL's order. Invalid covers SDL buttons with no match here, such as misc1.
 */
namespace Shared.Gamepad
{
    public enum Button
    {
        Invalid = -1,
        A,
        B,
        X,
        Y,
        Back,
        Guide,
        Start,
        LeftStick,
        RightStick,
        LeftShoulder,
        RightShoulder,
        DpadUp,
        DpadDown,
        DpadLeft,
        DpadRight
    }
}
