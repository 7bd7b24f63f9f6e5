namespace GuideMaster
{
    /// <summary>
    /// MID-Nummern, die mit HeaderData.Mid verglichen werden
    /// </summary>
    public enum MidType
    {
        MID_0005 = 5,
        MID_0061 = 61
    }
}
