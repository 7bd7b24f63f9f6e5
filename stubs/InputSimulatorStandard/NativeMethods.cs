// Part of the replacement for GregsStack.InputSimulatorStandard: the user32 SendInput call
// behind KeyboardSimulator.
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace GregsStack.InputSimulatorStandard.Native
{
    /// <summary>
    /// P/Invoke of user32 SendInput
    /// </summary>
    internal static class NativeMethods
    {
        internal const uint INPUT_KEYBOARD = 1;
        internal const uint KEYEVENTF_KEYUP = 0x0002;
        internal const uint KEYEVENTF_UNICODE = 0x0004;

        [StructLayout(LayoutKind.Sequential)]
        internal struct INPUT
        {
            public uint Type;
            public INPUTUNION Data;
        }

        /// <summary>
        /// The union holds the mouse variant too, so that INPUT has the size SendInput expects
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct INPUTUNION
        {
            [FieldOffset(0)] public MOUSEINPUT Mouse;
            [FieldOffset(0)] public KEYBDINPUT Keyboard;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct MOUSEINPUT
        {
            public int X;
            public int Y;
            public uint MouseData;
            public uint Flags;
            public uint Time;
            public System.IntPtr ExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct KEYBDINPUT
        {
            public ushort KeyCode;
            public ushort Scan;
            public uint Flags;
            public uint Time;
            public System.IntPtr ExtraInfo;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint numberOfInputs, INPUT[] inputs, int sizeOfInputStructure);

        /// <summary>
        /// Builds one keyboard event
        /// </summary>
        internal static INPUT KeyInput(ushort keyCode, char scan, uint flags)
        {
            var input = new INPUT { Type = INPUT_KEYBOARD };
            input.Data.Keyboard = new KEYBDINPUT { KeyCode = keyCode, Scan = scan, Flags = flags };
            return input;
        }

        /// <summary>
        /// Sends the events; throws when Windows took fewer than given (blocked or failed)
        /// </summary>
        internal static void Send(INPUT[] inputs)
        {
            uint sent = SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<INPUT>());
            if (sent != inputs.Length)
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}
