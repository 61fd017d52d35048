/*
 * Handler types for a controller being added or removed, passed that controller.
 */
using Shared.Gamepad;

namespace Shared.Helpers.SDL2
{
    public delegate void SDL2ControllerAdded(Controller controller);
    public delegate void SDL2ControllerRemoved(Controller controller);
}
