/*
 * Carries which Stick moved and in which StickDirection, plus a settable Handled flag that starts
 * false.
 */
namespace Shared.Gamepad
{
    public class ControllerNudgedEventArgs
    {
        public bool Handled { get; set; }
        public Stick Stick { get; set; }
        public StickDirection Direction { get; set; }

        public ControllerNudgedEventArgs(Stick stick, StickDirection direction)
        {
            Handled = false;
            Stick = stick;
            Direction = direction;
        }
    }
}
