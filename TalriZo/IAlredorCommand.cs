namespace TalriZo
{
    /// <summary>
    /// The command interface under the name the commands implement.
    /// </summary>
    public interface IAlredorCommand : IStwCommand
    {
    }
}
