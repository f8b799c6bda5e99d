// Stand-in for the WindowsInput (InputSimulator) library: the members the on-screen keyboard of
// Views.Common calls. Key strokes go to the focused window through user32 SendInput.
using System;
using System.Runtime.InteropServices;
using WindowsInput.Native;

namespace WindowsInput
{
    public class InputSimulator
    {
        public KeyboardSimulator Keyboard { get; } = new KeyboardSimulator();
    }

    public class KeyboardSimulator
    {
        private const uint InputKeyboard = 1;
        private const uint KeyEventKeyUp = 0x0002;

        /// <summary>Presses and releases the key.</summary>
        public KeyboardSimulator KeyPress(VirtualKeyCode keyCode)
        {
            Send(Key(keyCode, false), Key(keyCode, true));
            return this;
        }

        /// <summary>Holds the modifier down around one press of the key.</summary>
        public KeyboardSimulator ModifiedKeyStroke(VirtualKeyCode modifierKeyCode, VirtualKeyCode keyCode)
        {
            Send(Key(modifierKeyCode, false), Key(keyCode, false), Key(keyCode, true), Key(modifierKeyCode, true));
            return this;
        }

        /// <summary>
        /// Each key event leaves the scan code at zero and never sets the extended-key flag,
        /// whereas the WindowsInput library fills the scan code through MapVirtualKey and flags
        /// extended keys.
        /// </summary>
        private static Input Key(VirtualKeyCode keyCode, bool up) => new Input
        {
            Type = InputKeyboard,
            Data = new InputUnion { Keyboard = new KeyboardInput { VirtualKey = (ushort)keyCode, Flags = up ? KeyEventKeyUp : 0 } }
        };

        private static void Send(params Input[] inputs)
        {
            if (SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(typeof(Input))) != inputs.Length)
            {
                throw new Exception($"SendInput sent fewer than {inputs.Length} inputs, error {Marshal.GetLastWin32Error()}.");
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint count, Input[] inputs, int size);

        [StructLayout(LayoutKind.Sequential)]
        private struct Input
        {
            public uint Type;
            public InputUnion Data;
        }

        // The union is as large as its biggest member, MOUSEINPUT, as SendInput expects.
        [StructLayout(LayoutKind.Explicit)]
        private struct InputUnion
        {
            [FieldOffset(0)] public MouseInput Mouse;
            [FieldOffset(0)] public KeyboardInput Keyboard;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MouseInput
        {
            public int X;
            public int Y;
            public uint MouseData;
            public uint Flags;
            public uint Time;
            public IntPtr ExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct KeyboardInput
        {
            public ushort VirtualKey;
            public ushort Scan;
            public uint Flags;
            public uint Time;
            public IntPtr ExtraInfo;
        }
    }
}
