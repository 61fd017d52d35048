/*
 * Carries the mapped Button from a controller button event, plus a settable Handled flag that
 * starts false.
 */
namespace Shared.Gamepad
{
    public class ControllerButtonEventArgs
    {
        public bool Handled { get; set; }
        public Button Button { get; set; }

        public ControllerButtonEventArgs(Button button)
        {
            Handled = false;
            Button = button;
        }
    }
}
