/*
 * Turns SDL game controller events into per-controller state. ProcessEvent sends device-added and
 * device-removed events to AddController and RemoveController. These keep a list of Controller
 * objects keyed by the joystick instance id and raise OnAdded or OnRemoved. Button and axis events
 * are matched to a Controller through FindController and written into it. Button codes go through
 * a static map that is built once, and raw axis values are scaled to roughly -1..1, with small
 * values cut to zero. Button-up and axis events for an unknown id first try to add that
 * controller, while button-down events for one are dropped.
 */
using Shared.Gamepad;
using SDL2Binding;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Helpers.SDL2
{
    /// <summary>
    /// Owns the opened SDL controller handles through its Controller objects and releases them in
    /// Dispose.
    /// </summary>
    public class SDL2Controllers : IDisposable
    {
        /// <summary>
        /// Static and filled once by the static constructor. A button code missing from the map,
        /// such as a misc or paddle button, is reported as Button.Invalid.
        /// </summary>
        private static IDictionary<SDL.SDL_GameControllerButton, Button> m_InputMap;
        /// <summary>
        /// Null until the first controller is added, and set back to null by Dispose;
        /// FindController copes with null through the null-conditional call.
        /// </summary>
        private ICollection<Controller> m_Controllers;
        /// <summary>
        /// Normalized axis values whose magnitude is below this are snapped to 0; for example, a
        /// raw value of 1000 gives 1000 / 32767 ≈ 0.031, which becomes 0, while 2000 gives ≈ 0.061
        /// and is kept.
        /// </summary>
        public static float AxisDeadzone = 0.05f;
        public static float AxisNudgeDeadzone = 0.7f;

        /// <summary>
        /// Raised after the new Controller has been appended to the list, so FindController already
        /// sees it inside a handler.
        /// </summary>
        public event SDL2ControllerAdded OnAdded;
        /// <summary>
        /// Raised after the Controller has left the list but before it is disposed, so handlers can
        /// still read it.
        /// </summary>
        public event SDL2ControllerRemoved OnRemoved;

        /// <summary>
        /// Runs once before the first use of the class, so m_InputMap is filled before any event is
        /// translated.
        /// </summary>
        static SDL2Controllers()
        {
            MapInputs();
        }

        /// <summary>
        /// Returns true for the five controller event types it handles, even when adding or
        /// removing failed and was only logged; any other event type returns false untouched.
        /// </summary>
        public bool ProcessEvent(SDL.SDL_Event sdlEvent)
        {
            switch (sdlEvent.type)
            {
                case SDL.SDL_EventType.SDL_CONTROLLERDEVICEADDED:
                    if (!AddController(sdlEvent.cdevice.which))
                        LogHelper.Write(ELogLevel.Info, "Failed to add SDL controller {0}", sdlEvent.cdevice.which);
                    break;

                case SDL.SDL_EventType.SDL_CONTROLLERDEVICEREMOVED:
                    if (!RemoveController(sdlEvent.cdevice.which))
                        LogHelper.Write(ELogLevel.Info, "Failed to remove SDL controller {0}", sdlEvent.cdevice.which);
                    break;

                case SDL.SDL_EventType.SDL_CONTROLLERAXISMOTION:
                    EventAxis(sdlEvent.caxis);
                    break;

                case SDL.SDL_EventType.SDL_CONTROLLERBUTTONDOWN:
                    EventButtonDown(sdlEvent.cbutton);
                    break;

                case SDL.SDL_EventType.SDL_CONTROLLERBUTTONUP:
                    EventButtonUp(sdlEvent.cbutton);
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A second call returns at once because the list is already null; a later AddController
        /// would create a fresh list.
        /// </summary>
        public void Dispose()
        {
            if (m_Controllers == null)
                return;

            foreach (Controller controller in m_Controllers)
                controller.Dispose();

            m_Controllers = null;
        }

        /// <summary>
        /// At device-added time the id is the device index; the stored Controller gets the instance
        /// id read below.
        /// </summary>
        private bool AddController(int id)
        {
            // The device is opened before checking for a duplicate. For an id that is already
            // tracked, the new handle is closed again and this returns false.
            var controller = SDL.SDL_GameControllerOpen(id);

            // A failed open leaves the list and events untouched.
            if (controller == IntPtr.Zero)
                return false;

            // Events after device-added carry the joystick's instance id, not the device index.
            id = SDL.SDL_JoystickInstanceID(SDL.SDL_GameControllerGetJoystick(controller));

            if (FindController(id) != null)
            {
                SDL.SDL_GameControllerClose(controller);
                return false;
            }

            // Created lazily with room for four controllers; the list still grows past that.
            if (m_Controllers == null)
                m_Controllers = new List<Controller>(4);

            var controllerObj = new Controller(id, controller);
            m_Controllers.Add(controllerObj);

            OnAdded?.Invoke(controllerObj);

            return true;
        }

        private bool RemoveController(int id)
        {
            // A missing id, including the case where no list exists yet, reports failure.
            var controller = FindController(id);

            if (controller == null)
                return false;

            if (!m_Controllers.Remove(controller))
                return false;

            OnRemoved?.Invoke(controller);

            controller.Dispose();
            return true;
        }

        /// <summary>
        /// Linear search by instance id; returns null when the list is null or nothing matches.
        /// </summary>
        private Controller FindController(int id)
        {
            return m_Controllers?.FirstOrDefault(c => c.Id == id);
        }

        /// <summary>
        /// A release from a controller not yet tracked first tries to register it, then looks it up
        /// again because AddController returns only success or failure.
        /// </summary>
        private void EventButtonUp(SDL.SDL_ControllerButtonEvent buttonEvent)
        {
            var controller = FindController(buttonEvent.which);

            if (controller == null)
            {
                if (!AddController(buttonEvent.which))
                    return;

                controller = FindController(buttonEvent.which);
            }

            // Unmapped codes are passed on as Button.Invalid; false marks the button as released.
            controller.UpdateButton(m_InputMap.TryGetValue(buttonEvent.button, out var button) ? button : Button.Invalid, false);
        }

        private void EventButtonDown(SDL.SDL_ControllerButtonEvent buttonEvent)
        {
            // Unlike releases and axis motion, a press from an untracked controller is ignored and
            // never triggers AddController.
            FindController(buttonEvent.which)?.UpdateButton(m_InputMap.TryGetValue(buttonEvent.button, out var button) ? button : Button.Invalid, true);
        }

        /// <summary>
        /// Stores only the four stick axes; other axis codes, such as the triggers, match no case
        /// and are dropped after scaling.
        /// </summary>
        private void EventAxis(SDL.SDL_ControllerAxisEvent axisEvent)
        {
            var controller = FindController(axisEvent.which);

            if (controller == null)
            {
                if (!AddController(axisEvent.which))
                    return;

                controller = FindController(axisEvent.which);
            }

            // Scales the signed 16-bit value by 32767; for example, 16384 becomes ≈ 0.5, and
            // -32768 becomes ≈ -1.00003, just past -1.
            float axis = axisEvent.value / (float)Int16.MaxValue;
            if (Math.Abs(axis) < AxisDeadzone)
                axis = 0;

            switch (axisEvent.axis)
            {
                case SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTX:
                    controller.LeftAxisValueX = axis;
                    break;

                case SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTY:
                    controller.LeftAxisValueY = axis;
                    break;

                case SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_RIGHTX:
                    controller.RightAxisValueX = axis;
                    break;

                case SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_RIGHTY:
                    controller.RightAxisValueY = axis;
                    break;
            }
        }

        /// <summary>
        /// The SDL invalid code is mapped explicitly to Button.Invalid, alongside the fifteen real
        /// buttons.
        /// </summary>
        private static void MapInputs()
        {
            m_InputMap = new Dictionary<SDL.SDL_GameControllerButton, Button>
            {
                { SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_INVALID, Button.Invalid },
                { SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_A, Button.A },
                { SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_B, Button.B },
                { SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_X, Button.X },
                { SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_Y, Button.Y },
                { SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_BACK, Button.Back },
                { SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_GUIDE, Button.Guide },
                { SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_START, Button.Start },
                { SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_LEFTSTICK, Button.LeftStick },
                { SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_RIGHTSTICK, Button.RightStick },
                { SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_LEFTSHOULDER,  Button.LeftShoulder },
                { SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_RIGHTSHOULDER, Button.RightShoulder },
                { SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_UP,    Button.DpadUp },
                { SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_DOWN,  Button.DpadDown },
                { SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_LEFT,  Button.DpadLeft },
                { SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_RIGHT, Button.DpadRight },
            };
        }
    }
}
