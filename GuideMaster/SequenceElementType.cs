namespace GuideMaster
{
    /// <summary>
    /// Typ eines Sequenzelements, wird mit Namen in die Sequenz-XML geschrieben.
    /// </summary>
    public enum SequenceElementType
    {
        Undefined = 0,
        Tightening,
        Action,
        Text,
        Wait,
        Condition,
        Dialog
    }
}
