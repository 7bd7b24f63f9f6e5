using MsgBoxDialog;
using MyDebug;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace SolteLor
{
  /// <summary>
  /// Chooses where the program keeps its data: in the user's own folder (AppData) or in one folder
  /// for all users of the computer (ProgramData). The choice is a marker file in the common
  /// folder, so it is known before any setting is read.
  /// </summary>
  public class SettingsForAll
  {
    #region fields

    /// <summary>
    /// Marker file in the common folder: while it exists, all users share the common folder.
    /// </summary>
    public const string MarkerFileName = "SettingsForAllUsers.txt";

    private readonly string localDataPath;
    private readonly string commonDataPath;

    #endregion fields

    #region properties

    /// <summary>
    /// True while the data of all users is kept in the common folder.
    /// </summary>
    public bool IsCommon { get; private set; }

    /// <summary>
    /// The data folder in use.
    /// </summary>
    public string CurrentDataPath { get { return IsCommon ? commonDataPath : localDataPath; } }

    /// <summary>
    /// The data folder not in use (source of the copy methods).
    /// </summary>
    public string OtherDataPath { get { return IsCommon ? localDataPath : commonDataPath; } }

    private string MarkerFilePath { get { return Path.Combine(commonDataPath, MarkerFileName); } }

    #endregion properties

    #region methods

    /// <param name="relPath">folder below AppData / ProgramData, e.g. "Company\\Program"</param>
    public SettingsForAll(string relPath)
    {
      localDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), relPath);
      commonDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), relPath);
      IsCommon = File.Exists(MarkerFilePath);
    }

    /// <summary>
    /// Handler of the "for all users" check box: asks whether to switch, saves everything at the
    /// old place, switches, offers to copy data and licences to the new place and to restart.
    /// Refused or failed, the check box goes back to the current state.
    /// </summary>
    public void EnableChanged(CheckBox cb, Action saveAll, Action copyData, Action copyLicenses, Action restart)
    {
      bool toCommon = cb.IsChecked == true;
      if (toCommon == IsCommon)
      {
        return;
      }
      string newPath = toCommon ? commonDataPath : localDataPath;
      string question = Misc.GetLoc(toCommon ? "Settings_GlobalData_LocalToGlobal" : "Settings_GlobalData_GlobalToLocal", newPath);
      if (MsgBox.Show(question, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
      {
        cb.IsChecked = IsCommon;
        return;
      }

      saveAll?.Invoke();

      try
      {
        if (toCommon)
        {
          Directory.CreateDirectory(commonDataPath);
          File.WriteAllText(MarkerFilePath, DateTime.Now.ToString("s") + " " + Environment.UserName + Environment.NewLine);
        }
        else
        {
          File.Delete(MarkerFilePath);
        }
        Directory.CreateDirectory(newPath);
      }
      catch (Exception ex)
      {
        MyDbg.WriteLine($"SettingsForAll: switch failed: {ex}");
        MsgBox.Show(Misc.GetLoc("Settings_GlobalData_SystemError", ex.Message), MessageBoxButton.OK, MessageBoxImage.Error);
        cb.IsChecked = IsCommon;
        return;
      }
      IsCommon = toCommon;

      string warning = Environment.NewLine + Misc.GetLoc("Settings_GlobalData_CopyWarning");
      if (MsgBox.Show(Misc.GetLoc("Settings_GlobalData_CopyData") + warning, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
      {
        copyData?.Invoke();
      }
      if (MsgBox.Show(Misc.GetLoc("Settings_GlobalData_CopyLicenses") + warning, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
      {
        copyLicenses?.Invoke();
      }
      if (MsgBox.Show(Misc.GetLoc("Settings_GlobalData_SwitchNow"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
      {
        restart?.Invoke();
      }
    }

    /// <summary>
    /// Copies a folder (with subfolders) from the other data folder into the current one;
    /// existing files are overwritten. Nothing happens if the other folder has no such folder.
    /// </summary>
    public void CopyOtherDirToCurrent(string subDir)
    {
      CopyDir(Path.Combine(OtherDataPath, subDir), Path.Combine(CurrentDataPath, subDir));
    }

    /// <summary>
    /// Copies a file from the other data folder into the current one (overwriting).
    /// </summary>
    public void CopyOtherFileToCurrent(string fileName)
    {
      string source = Path.Combine(OtherDataPath, fileName);
      if (!File.Exists(source))
      {
        return;
      }
      string destination = Path.Combine(CurrentDataPath, fileName);
      Directory.CreateDirectory(Path.GetDirectoryName(destination));
      File.Copy(source, destination, true);
    }

    private static void CopyDir(string source, string destination)
    {
      if (!Directory.Exists(source))
      {
        return;
      }
      Directory.CreateDirectory(destination);
      foreach (string file in Directory.GetFiles(source))
      {
        File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), true);
      }
      foreach (string dir in Directory.GetDirectories(source))
      {
        CopyDir(dir, Path.Combine(destination, Path.GetFileName(dir)));
      }
    }

    #endregion methods
  }
}
