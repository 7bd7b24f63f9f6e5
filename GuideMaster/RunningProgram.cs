namespace GuideMaster
{
    /// <summary>
    /// Ein laufendes Programm mit Hauptfenster, als Ziel der Tastatureingabe wählbar (WindowWindows)
    /// </summary>
    public class RunningProgram
    {
        public string WindowTitle { get; set; }
        public string FileName { get; set; }
    }
}
