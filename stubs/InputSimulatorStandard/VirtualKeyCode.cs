// Replaces GregsStack.InputSimulatorStandard.Native.VirtualKeyCode, which no package registry serves.
// Only the keys a keyboard wedge ends a field or a record with; the values are the Windows
// virtual-key codes.

namespace GregsStack.InputSimulatorStandard.Native
{
    /// <summary>
    /// Windows virtual-key codes
    /// </summary>
    public enum VirtualKeyCode : ushort
    {
        TAB = 0x09,
        RETURN = 0x0D,
    }
}
