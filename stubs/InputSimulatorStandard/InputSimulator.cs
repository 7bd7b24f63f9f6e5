// Replaces GregsStack.InputSimulatorStandard (InputSimulator, its keyboard), which no package
// registry serves. Holds only what GuideMaster's keyboard wedge (KeyboardSend) needs: typing a
// text and pressing single keys in the window that has the focus, through the Windows SendInput
// API (user32). Compiles everywhere, works on Windows only.
using GregsStack.InputSimulatorStandard.Native;

namespace GregsStack.InputSimulatorStandard
{
    /// <summary>
    /// Simulates input to the window that has the keyboard focus
    /// </summary>
    public class InputSimulator
    {
        /// <summary>
        /// Keyboard of the simulator
        /// </summary>
        public KeyboardSimulator Keyboard { get; } = new KeyboardSimulator();
    }

    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// Simulates keyboard input through SendInput
    /// </summary>
    public class KeyboardSimulator
    {
        /// <summary>
        /// Types the text character by character as Unicode input, regardless of the keyboard layout
        /// </summary>
        /// <param name="text">Text to type</param>
        /// <returns>This simulator, for chained calls</returns>
        /// <exception cref="System.ComponentModel.Win32Exception">SendInput did not take all events</exception>
        public KeyboardSimulator TextEntry(string text)
        {
            if (string.IsNullOrEmpty(text))
                return this;

            var inputs = new NativeMethods.INPUT[text.Length * 2];
            for (int i = 0; i < text.Length; i++)
            {
                inputs[2 * i] = NativeMethods.KeyInput(0, text[i], NativeMethods.KEYEVENTF_UNICODE);
                inputs[2 * i + 1] = NativeMethods.KeyInput(0, text[i], NativeMethods.KEYEVENTF_UNICODE | NativeMethods.KEYEVENTF_KEYUP);
            }
            NativeMethods.Send(inputs);
            return this;
        }

        /// <summary>
        /// Presses and releases one key
        /// </summary>
        /// <param name="keyCode">Virtual key</param>
        /// <returns>This simulator, for chained calls</returns>
        /// <exception cref="System.ComponentModel.Win32Exception">SendInput did not take all events</exception>
        public KeyboardSimulator KeyPress(VirtualKeyCode keyCode)
        {
            var inputs = new NativeMethods.INPUT[]
            {
                NativeMethods.KeyInput((ushort)keyCode, '\0', 0),
                NativeMethods.KeyInput((ushort)keyCode, '\0', NativeMethods.KEYEVENTF_KEYUP),
            };
            NativeMethods.Send(inputs);
            return this;
        }
    }
}
