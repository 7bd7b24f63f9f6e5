/*
 * Event argument type that carries one settable Command string to handlers.
 */
using System;

namespace BelriRia
{
    public class PreviewSelEventArgs : EventArgs
    {
        public string Command { get; set; }
    }
}
