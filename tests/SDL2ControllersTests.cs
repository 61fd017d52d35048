/*
 * Tests the library's SDL controller tracking end to end with virtual pads. Each test attaches a
 * pad, sends typed lines, and compares the recorded list of added, button, nudge and removed
 * entries. The fixture starts SDL once for the whole class. xUnit builds a new test object for
 * each test, which subscribes to the shared add and remove events in its constructor and
 * unsubscribes in Dispose, so earlier tests' handlers don't record into later ones.
 */
using System;
using System.Collections.Generic;
using Shared.Gamepad;
using Shared.Helpers.SDL2;
using Stubs;
using Xunit;

namespace Shared.Tests
{
    /// <summary>
    /// SDL starts once a process.
    /// </summary>
    public class SDL2Fixture : IDisposable
    {
        public SDL2Fixture()
        {
            // A false result fails the fixture, and with it every test in the class.
            Assert.True(SDL2Helper.Initialize());
        }

        public void Dispose()
        {
            SDL2Helper.Shutdown();
        }
    }

    /// <summary>
    /// Drives SDL virtual controllers and records what the library raises, as lines.
    /// </summary>
    public class SDL2ControllersTests : IClassFixture<SDL2Fixture>, IDisposable
    {
        /// <summary>
        /// Entries in arrival order, compared as a whole, so an extra or missing event fails the
        /// test.
        /// </summary>
        private readonly List<string> m_Seen = new List<string>();
        /// <summary>
        /// The most recently added controller. Removed compares against it to tell this pad from
        /// another.
        /// </summary>
        private Controller m_Controller;

        public SDL2ControllersTests()
        {
            // These events are static and shared across tests, so every subscription here must be
            // undone in Dispose.
            SDL2Helper.Controllers.OnAdded += Added;
            SDL2Helper.Controllers.OnRemoved += Removed;
        }

        public void Dispose()
        {
            SDL2Helper.Controllers.OnAdded -= Added;
            SDL2Helper.Controllers.OnRemoved -= Removed;
        }

        private void Added(Controller controller)
        {
            m_Seen.Add("added");
            m_Controller = controller;
            // The recorders are attached inside the add event, so they are in place before any
            // line is sent to the pad.
            controller.OnButtonDown += (c, e) => m_Seen.Add($"{e.Button} down");
            controller.OnButtonUp += (c, e) => m_Seen.Add($"{e.Button} up");
            controller.OnNudged += (c, e) => m_Seen.Add($"{e.Stick} {e.Direction}");
        }

        private void Removed(Controller controller)
        {
            m_Seen.Add(controller == m_Controller ? "removed" : "another removed");
        }

        /// <summary>
        /// Attaches a pad and pumps SDL, so that its controller is open before any input.
        /// </summary>
        private static VirtualPad Attach()
        {
            var pad = new VirtualPad();
            SDL2Helper.DoMessageLoop();
            return pad;
        }

        private static void Send(VirtualPad pad, params string[] lines)
        {
            foreach (string line in lines)
            {
                // The line itself is the assertion message, so a failure shows which step the pad
                // rejected.
                Assert.True(pad.Send(line), line);
                // Pumping after every line makes each state change produce its events before the
                // next line is sent.
                SDL2Helper.DoMessageLoop();
            }
        }

        [Fact]
        public void Controller_IsAddedAndRemoved()
        {
            var pad = Attach();
            Assert.Equal(new[] { "added" }, m_Seen);

            Send(pad, "detach");
            Assert.Equal(new[] { "added", "removed" }, m_Seen);
        }

        [Fact]
        public void Button_DownAndUp_ReachTheEvents()
        {
            var pad = Attach();

            Send(pad, "dpad_left down", "dpad_left up", "detach");

            Assert.Equal(new[] { "added", "DpadLeft down", "DpadLeft up", "removed" }, m_Seen);
        }

        [Fact]
        public void UnmappedButton_ReachesTheEventsAsInvalid()
        {
            var pad = Attach();

            Send(pad, "misc1 down", "misc1 up", "a down", "detach");

            // misc1 exists in SDL but has no Button value, so it arrives as Invalid. The test also
            // expects that detaching while a is held yields "A up" before "removed".
            Assert.Equal(new[] { "added", "Invalid down", "Invalid up", "A down", "A up", "removed" }, m_Seen);
        }

        [Fact]
        public void Axis_UnderTheDeadzone_ReadsZero()
        {
            var pad = Attach();

            Send(pad, "rightx 10000");
            // 10000 out of SDL's full scale of 32767 is about 0.3052, compared to four decimal
            // places.
            Assert.Equal(10000 / 32767f, m_Controller.RightAxisValueX, 4);
            Send(pad, "rightx 1000");
            // 1000 would be about 0.0305. The test expects it to fall under the library's axis
            // deadzone and read exactly 0.
            Assert.Equal(0f, m_Controller.RightAxisValueX);
            Send(pad, "detach");
        }

        [Fact]
        public void Stick_PushedPastTheNudgeDeadzone_NudgesOnceAPush()
        {
            var pad = Attach();

            // -30000 crosses out of the nudge deadzone and nudges Up. -32000 is already outside,
            // so it doesn't nudge. 0 returns inside silently. rightx 30000 then nudges Right once.
            Send(pad, "lefty -30000", "lefty -32000", "lefty 0", "rightx 30000", "detach");

            Assert.Equal(new[] { "added", "Left Up", "Right Right", "removed" }, m_Seen);
        }

        [Fact]
        public void Handled_StopsTheLaterHandlers()
        {
            var pad = Attach();
            // These handlers are added after Added's recorders, so the recorder still runs first
            // and only the "late" handlers are stopped. OnButtonUp gets no extra handlers, so "A
            // up" is recorded normally.
            m_Controller.OnButtonDown += (c, e) => e.Handled = true;
            m_Controller.OnButtonDown += (c, e) => m_Seen.Add("late");
            m_Controller.OnNudged += (c, e) => e.Handled = true;
            m_Controller.OnNudged += (c, e) => m_Seen.Add("late");

            Send(pad, "a down", "a up", "leftx 30000", "detach");

            Assert.Equal(new[] { "added", "A down", "A up", "Left Right", "removed" }, m_Seen);
        }

        [Fact]
        public void SecondController_AfterTheFirstIsRemoved_IsTracked()
        {
            // The first pad is gone before the second exists, so m_Controller is replaced and the
            // second removal also reads "removed".
            Send(Attach(), "detach");
            var pad = Attach();

            Send(pad, "a down", "a up", "detach");

            Assert.Equal(new[] { "added", "removed", "added", "A down", "A up", "removed" }, m_Seen);
        }
    }
}
