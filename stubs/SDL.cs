// Stand-in for the SDL2 binding that the library was written against: only the members it calls,
// P/Invoking the real SDL from Debian's libsdl2-2.0-0. The layouts and values are SDL's own.
using System;
using System.Runtime.InteropServices;

namespace SDL2Binding
{
    public static class SDL
    {
        private const string nativeLibName = "libSDL2-2.0.so.0";

        [Flags]
        public enum SDL_InitFlags : uint
        {
            /// <summary>
            /// Only the game controller flag is named here. In SDL, this flag also starts the
            /// joystick and event subsystems it depends on.
            /// </summary>
            SDL_INIT_GAMECONTROLLER = 0x2000
        }

        /// <summary>
        /// Only the five controller event types are named. SDL_PollEvent still returns every other
        /// SDL event type, which shows up here as an unnamed number.
        /// </summary>
        public enum SDL_EventType : uint
        {
            SDL_CONTROLLERAXISMOTION = 0x650,
            SDL_CONTROLLERBUTTONDOWN,
            SDL_CONTROLLERBUTTONUP,
            SDL_CONTROLLERDEVICEADDED,
            SDL_CONTROLLERDEVICEREMOVED
        }

        public enum SDL_GameControllerButton : sbyte
        {
            SDL_CONTROLLER_BUTTON_INVALID = -1,
            SDL_CONTROLLER_BUTTON_A,
            SDL_CONTROLLER_BUTTON_B,
            SDL_CONTROLLER_BUTTON_X,
            SDL_CONTROLLER_BUTTON_Y,
            SDL_CONTROLLER_BUTTON_BACK,
            SDL_CONTROLLER_BUTTON_GUIDE,
            SDL_CONTROLLER_BUTTON_START,
            SDL_CONTROLLER_BUTTON_LEFTSTICK,
            SDL_CONTROLLER_BUTTON_RIGHTSTICK,
            SDL_CONTROLLER_BUTTON_LEFTSHOULDER,
            SDL_CONTROLLER_BUTTON_RIGHTSHOULDER,
            SDL_CONTROLLER_BUTTON_DPAD_UP,
            SDL_CONTROLLER_BUTTON_DPAD_DOWN,
            SDL_CONTROLLER_BUTTON_DPAD_LEFT,
            SDL_CONTROLLER_BUTTON_DPAD_RIGHT,
            SDL_CONTROLLER_BUTTON_MISC1
        }

        public enum SDL_GameControllerAxis : sbyte
        {
            SDL_CONTROLLER_AXIS_INVALID = -1,
            SDL_CONTROLLER_AXIS_LEFTX,
            SDL_CONTROLLER_AXIS_LEFTY,
            SDL_CONTROLLER_AXIS_RIGHTX,
            SDL_CONTROLLER_AXIS_RIGHTY
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_ControllerDeviceEvent
        {
            public SDL_EventType type;
            public uint timestamp;
            public int which;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_ControllerButtonEvent
        {
            public SDL_EventType type;
            public uint timestamp;
            public int which;
            public SDL_GameControllerButton button;
            public byte state;
        }

        [StructLayout(LayoutKind.Explicit)]
        public struct SDL_ControllerAxisEvent
        {
            [FieldOffset(0)] public SDL_EventType type;
            [FieldOffset(4)] public uint timestamp;
            [FieldOffset(8)] public int which;
            [FieldOffset(12)] public SDL_GameControllerAxis axis;
            [FieldOffset(16)] public short value;
        }

        /// <summary>
        /// Only the controller views of SDL's event union are declared, over the 56 bytes that
        /// SDL_PollEvent fills.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 56)]
        public struct SDL_Event
        {
            [FieldOffset(0)] public SDL_EventType type;
            [FieldOffset(0)] public SDL_ControllerDeviceEvent cdevice;
            [FieldOffset(0)] public SDL_ControllerAxisEvent caxis;
            [FieldOffset(0)] public SDL_ControllerButtonEvent cbutton;
        }

        /// <summary>
        /// SDL_VIRTUAL_JOYSTICK_DESC_VERSION 1. The callbacks are left null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SDL_VirtualJoystickDesc
        {
            public ushort version;
            public ushort type;
            public ushort naxes;
            public ushort nbuttons;
            public ushort nhats;
            public ushort vendor_id;
            public ushort product_id;
            public ushort padding;
            public uint button_mask;
            public uint axis_mask;
            public string name;
            public IntPtr userdata, Update, SetPlayerIndex, Rumble, RumbleTriggers, SetLED, SendEffect;
        }

        public const ushort SDL_JOYSTICK_TYPE_GAMECONTROLLER = 1;

        [DllImport(nativeLibName)]
        public static extern int SDL_Init(SDL_InitFlags flags);

        [DllImport(nativeLibName)]
        public static extern uint SDL_WasInit(SDL_InitFlags flags);

        [DllImport(nativeLibName)]
        public static extern void SDL_Quit();

        [DllImport(nativeLibName)]
        public static extern int SDL_PollEvent(ref SDL_Event _event);

        [DllImport(nativeLibName)]
        public static extern IntPtr SDL_GameControllerOpen(int joystick_index);

        [DllImport(nativeLibName)]
        public static extern void SDL_GameControllerClose(IntPtr gamecontroller);

        [DllImport(nativeLibName)]
        public static extern IntPtr SDL_GameControllerGetJoystick(IntPtr gamecontroller);

        [DllImport(nativeLibName)]
        public static extern int SDL_JoystickInstanceID(IntPtr joystick);

        [DllImport(nativeLibName)]
        public static extern int SDL_JoystickAttachVirtualEx(ref SDL_VirtualJoystickDesc desc);

        [DllImport(nativeLibName)]
        public static extern int SDL_JoystickDetachVirtual(int device_index);

        [DllImport(nativeLibName)]
        public static extern IntPtr SDL_JoystickOpen(int device_index);

        [DllImport(nativeLibName)]
        public static extern void SDL_JoystickClose(IntPtr joystick);

        [DllImport(nativeLibName)]
        public static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        [DllImport(nativeLibName)]
        public static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
    }
}
