using System;

namespace SolteLor.ButtonMenu
{
    /// <summary>
    /// Passed with ButtonMenu events: the menu left and the menu entered.
    /// </summary>
    public class MenuChangeInfo<T> : EventArgs where T : struct, Enum
    {
        public T From { get; }
        public T To { get; }

        public MenuChangeInfo(T from, T to)
        {
            From = from;
            To = to;
        }
    }

    /// <summary>
    /// Passed with PreEnterMenu before a menu is entered; a handler sets Locked to keep the
    /// current menu (e.g. password refused).
    /// </summary>
    public class PreMenuChangeInfo<T> : MenuChangeInfo<T> where T : struct, Enum
    {
        public bool Locked { get; set; }

        public PreMenuChangeInfo(T from, T to) : base(from, to)
        {
        }
    }
}
