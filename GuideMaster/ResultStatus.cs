namespace GuideMaster
{
    /// <summary>
    /// Ergebnis einer Verschraubung. Wird als Zahl in gmresults.db gespeichert: Werte nie ändern.
    /// </summary>
    public enum ResultStatus
    {
        Unset = 0,
        Pass = 1,
        Fail = 2,
        Fixed = 3
    }
}
