namespace GuideMaster
{
    /// <summary>
    /// Hält das Fenster zur Auswahl des Zielprogramms der Tastatureingabe (WindowWindows).
    /// Es gibt höchstens ein solches Fenster.
    /// </summary>
    public class KeyboardWindows
    {
        private WindowWindows windowWindows;

        /// <summary>
        /// Öffnet das Fenster; ist es schon offen, kommt es nach vorn.
        /// </summary>
        public void Open()
        {
            if (windowWindows != null)
            {
                windowWindows.Topmost = true;
                windowWindows.Topmost = false;
                windowWindows.Focus();
                return;
            }
            windowWindows = new WindowWindows();
            windowWindows.Owner = Global.menuMain;
            windowWindows.Closed += (s, e) => windowWindows = null;
            windowWindows.Show();
        }

        public void Close()
        {
            if (windowWindows != null)
            {
                windowWindows.Close();
            }
            // Freigegeben, damit Open ein neues Fenster anlegt.
            windowWindows = null;
        }
    }
}
