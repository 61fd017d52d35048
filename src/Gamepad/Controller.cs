/*
 * Wraps an open SDL game controller handle and turns the button states and axis values that
 * callers feed in into events. A button change raises the down or up event directly. Each axis
 * setter stores the new value and may first raise one nudge, chosen by comparing the old and new
 * values against the shared SDL2Controllers.AxisNudgeDeadzone. Dispose closes the SDL handle.
 */
using SDL2Binding;
using Shared.Helpers.SDL2;
using System;
using System.Linq;

namespace Shared.Gamepad
{
    public delegate void ControllerButtonChanged(Controller controller, ControllerButtonEventArgs args);
    public delegate void ControllerNudged(Controller controller, ControllerNudgedEventArgs args);

    /// <summary>
    /// One open SDL game controller. Handlers of each event are called in turn, and the first one
    /// that sets Handled stops the rest.
    /// </summary>
    public class Controller : IDisposable
    {
        /// <summary>
        /// The SDL handle, owned by this object. Only Dispose reads it.
        /// </summary>
        private readonly IntPtr m_Handle;
        /// <summary>
        /// The last value of each axis, kept so that UpdateAxis can tell when a stick crosses the
        /// deadzone. All four start at 0.
        /// </summary>
        private float m_LeftAxisValueX, m_LeftAxisValueY, m_RightAxisValueX, m_RightAxisValueY;

        public int Id { get; }

        public event ControllerButtonChanged OnButtonDown;
        public event ControllerButtonChanged OnButtonUp;
        public event ControllerNudged OnNudged;

        public Controller(int id, IntPtr handle)
        {
            Id = id;
            m_Handle = handle;
        }

        // SDL's Y grows downward, so a negative Y is Up.
        public float LeftAxisValueX
        {
            get => m_LeftAxisValueX;
            // Negative X maps to Left and positive X to Right. The setter stores the value whether
            // or not a nudge fires.
            set => m_LeftAxisValueX = UpdateAxis(Stick.Left, m_LeftAxisValueX, value, StickDirection.Left, StickDirection.Right);
        }

        public float LeftAxisValueY
        {
            get => m_LeftAxisValueY;
            set => m_LeftAxisValueY = UpdateAxis(Stick.Left, m_LeftAxisValueY, value, StickDirection.Up, StickDirection.Down);
        }

        public float RightAxisValueX
        {
            get => m_RightAxisValueX;
            set => m_RightAxisValueX = UpdateAxis(Stick.Right, m_RightAxisValueX, value, StickDirection.Left, StickDirection.Right);
        }

        public float RightAxisValueY
        {
            get => m_RightAxisValueY;
            set => m_RightAxisValueY = UpdateAxis(Stick.Right, m_RightAxisValueY, value, StickDirection.Up, StickDirection.Down);
        }

        public void UpdateButton(Button button, bool down)
        {
            // The down flag picks the event. With no handlers on it, no args object is built.
            var handlers = down ? OnButtonDown : OnButtonUp;
            if (handlers == null)
                return;

            var args = new ControllerButtonEventArgs(button);
            // TakeWhile checks Handled before each call, so the handler that sets it still
            // finishes but no later handler runs. The invocation list is a snapshot, so handlers
            // added during the loop first run on the next change.
            foreach (ControllerButtonChanged handler in handlers.GetInvocationList().TakeWhile(h => !args.Handled))
                handler(this, args);
        }

        public void Dispose()
        {
            // Closes the SDL game controller that this object was given.
            SDL.SDL_GameControllerClose(m_Handle);
        }

        /// <summary>
        /// Nudges once when the value passes from inside AxisNudgeDeadzone to beyond it, and returns
        /// the new value.
        /// </summary>
        private float UpdateAxis(Stick stick, float oldValue, float value, StickDirection negative, StickDirection positive)
        {
            float deadzone = SDL2Controllers.AxisNudgeDeadzone;
            // A nudge fires only when the value crosses outward. For example, with a deadzone of
            // 0.5, going from 0.2 to 0.9 nudges; 0.9 to 1.0 does not, because the old value was
            // already outside; and 0.9 to 0.1 does not, because the new value is inside. A value
            // exactly at the deadzone counts as inside.
            if (OnNudged == null || Math.Abs(oldValue) > deadzone || Math.Abs(value) <= deadzone)
                return value;

            // The sign of the new value picks the direction. On an X setter, -0.9 gives Left and
            // 0.9 gives Right.
            var args = new ControllerNudgedEventArgs(stick, value < 0 ? negative : positive);
            foreach (ControllerNudged handler in OnNudged.GetInvocationList().TakeWhile(h => !args.Handled))
                handler(this, args);
            return value;
        }
    }
}
