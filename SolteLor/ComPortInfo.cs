using System;

namespace SolteLor
{
    // Combobox Items
    public class ComPortInfo
    {
        public int Number { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Manufacturer { get; set; }
        /// <summary>
        /// Pads names shorter than 5 characters with figure spaces so descriptions line up; e.g.
        /// "COM3" gets one.
        /// </summary>
        public string Text => $"{Name} {"".PadLeft(Math.Max(0, 5 - Name.Length), '\x2007')} {Description} ({Manufacturer}){(Preferred ? " ♥" : "")}";
        public bool Preferred { get; set; }

        // used for sorting the combobox, stop would be higher than lpt1, we want it last
        internal string Caption { get; set; }
    }
}
