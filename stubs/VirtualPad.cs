// Stand-in for a gamepad, since there is none here: an SDL virtual game controller, driven by typed
// lines. SDL turns what it sets into real controller events at the next poll.
using System;
using SDL2Binding;

namespace Stubs
{
    public class VirtualPad
    {
        private readonly int m_DeviceIndex;
        private readonly IntPtr m_Joystick;

        /// <summary>
        /// Attaches a controller with SDL's 6 axes and first 16 buttons, in SDL's own order, and opens it.
        /// </summary>
        public VirtualPad()
        {
            var desc = new SDL.SDL_VirtualJoystickDesc
            {
                version = 1,
                type = SDL.SDL_JOYSTICK_TYPE_GAMECONTROLLER,
                naxes = 6,
                nbuttons = 16,
                name = "Virtual Pad"
            };
            m_DeviceIndex = SDL.SDL_JoystickAttachVirtualEx(ref desc);
            m_Joystick = SDL.SDL_JoystickOpen(m_DeviceIndex);
            if (m_Joystick == IntPtr.Zero)
                throw new InvalidOperationException("Could not attach the virtual pad");
        }

        /// <summary>
        /// Takes "&lt;button&gt; down|up", "&lt;axis&gt; &lt;value&gt;" or "detach", with SDL's names
        /// (a, dpad_up, leftshoulder, leftx ...). Returns false for a line it doesn't understand.
        /// </summary>
        public bool Send(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 1 && words[0] == "detach")
            {
                SDL.SDL_JoystickClose(m_Joystick);
                return SDL.SDL_JoystickDetachVirtual(m_DeviceIndex) == 0;
            }
            if (words.Length != 2)
                return false;

            string name = words[0].ToUpperInvariant();
            if (Enum.TryParse("SDL_CONTROLLER_BUTTON_" + name, out SDL.SDL_GameControllerButton button) && (words[1] == "down" || words[1] == "up"))
                return SDL.SDL_JoystickSetVirtualButton(m_Joystick, (int)button, (byte)(words[1] == "down" ? 1 : 0)) == 0;
            if (Enum.TryParse("SDL_CONTROLLER_AXIS_" + name, out SDL.SDL_GameControllerAxis axis) && short.TryParse(words[1], out short value))
                return SDL.SDL_JoystickSetVirtualAxis(m_Joystick, (int)axis, value) == 0;
            return false;
        }
    }
}
