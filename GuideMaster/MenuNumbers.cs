namespace GuideMaster
{
    /// <summary>
    /// Menüs des Hauptfensters. Wird mit Namen in settings.xml gespeichert (SelectedMenu).
    /// </summary>
    public enum MenuNumbers
    {
        None,
        Device,
        Tools,
        Tightenings,
        Jobs,
        Sequences,
        Execution,
        Database,
        Settings
    }
}
