using MyDebug;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SolteLor.ImageGroup
{
  /// <summary>
  /// A folder of images shared by several users of the same picture (e.g. the image assistant):
  /// AddImage copies an image into the group folder and returns its reference (the file name
  /// there), RemoveImage gives a reference back. The reference counts are kept in an index file in
  /// the folder, so files no longer referenced can be deleted in a later session.
  /// </summary>
  public class ImageGroup
  {
    #region fields

    /// <summary>
    /// Name of the index file with one "reference;count" line per image.
    /// </summary>
    private const string indexFileName = "ImageGroup.txt";

    private readonly Dictionary<string, int> references = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    #endregion fields

    #region properties

    /// <summary>
    /// Base folder of all groups (the program's data folder); set before the first group is made.
    /// </summary>
    public static string ProgramDataFolderPath { get; set; }

    /// <summary>
    /// Folder name of this group below ProgramDataFolderPath.
    /// </summary>
    public string ImageFolderName { get; private set; }

    public string GroupFolderPath { get { return Path.Combine(ProgramDataFolderPath, ImageFolderName); } }

    /// <summary>
    /// Height in pixels the images are decoded to (saves memory); 0 decodes the full size.
    /// </summary>
    public int DecodePixelHeight { get; set; }

    /// <summary>
    /// True: RemoveImage deletes the file as soon as nothing refers to it any more.
    /// </summary>
    public bool AutoDeleteImageFile { get; set; }

    /// <summary>
    /// Size limits of the images LoadImage returns (aspect ratio kept); NaN or 0 means no limit.
    /// </summary>
    public double MaxWidth { get; set; } = double.NaN;
    public double MaxHeight { get; set; } = double.NaN;

    #endregion properties

    #region methods

    public ImageGroup(string group)
    {
      ImageFolderName = group;
      Directory.CreateDirectory(GroupFolderPath);
      LoadIndex();
    }

    /// <summary>
    /// Adds a reference to an image: a file outside the group folder is copied into it (under a
    /// free name), a file of the group (full path or reference) is only counted.
    /// </summary>
    /// <returns>the reference (file name in the group folder), null if there is no such file</returns>
    public string AddImage(string file)
    {
      if (string.IsNullOrEmpty(file))
      {
        return null;
      }
      string reference;
      string directory = Path.GetDirectoryName(file);
      if (string.IsNullOrEmpty(directory) || string.Equals(Path.GetFullPath(directory), Path.GetFullPath(GroupFolderPath), StringComparison.OrdinalIgnoreCase))
      {
        reference = Path.GetFileName(file);
        if (!File.Exists(Path.Combine(GroupFolderPath, reference)))
        {
          MyDbg.WriteLine($"ImageGroup.AddImage: '{file}' not found");
          return null;
        }
      }
      else
      {
        if (!File.Exists(file))
        {
          MyDbg.WriteLine($"ImageGroup.AddImage: '{file}' not found");
          return null;
        }
        reference = GetFreeName(Path.GetFileName(file));
        File.Copy(file, Path.Combine(GroupFolderPath, reference));
      }
      references.TryGetValue(reference, out int count);
      references[reference] = count + 1;
      SaveIndex();
      return reference;
    }

    /// <summary>
    /// Gives a reference back; with AutoDeleteImageFile the file goes with the last reference.
    /// </summary>
    public void RemoveImage(string reference)
    {
      if (string.IsNullOrEmpty(reference) || !references.TryGetValue(reference, out int count))
      {
        return;
      }
      if (count > 1)
      {
        references[reference] = count - 1;
      }
      else
      {
        references.Remove(reference);
        if (AutoDeleteImageFile)
        {
          DeleteFile(reference);
        }
      }
      SaveIndex();
    }

    /// <summary>
    /// Loads the image of a reference, decoded to DecodePixelHeight and sized to fit MaxWidth and
    /// MaxHeight; the file is not kept open.
    /// </summary>
    /// <returns>the image, null if the file is missing or no image</returns>
    public Image LoadImage(string reference)
    {
      if (string.IsNullOrEmpty(reference))
      {
        return null;
      }
      string path = Path.Combine(GroupFolderPath, reference);
      if (!File.Exists(path))
      {
        return null;
      }
      BitmapImage bitmap = new BitmapImage();
      try
      {
        bitmap.BeginInit();
        bitmap.UriSource = new Uri(path, UriKind.Absolute);
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
        if (DecodePixelHeight > 0)
        {
          bitmap.DecodePixelHeight = DecodePixelHeight;
        }
        bitmap.EndInit();
        bitmap.Freeze();
      }
      catch (Exception ex)
      {
        MyDbg.WriteLine($"ImageGroup.LoadImage: '{path}': {ex.Message}");
        return null;
      }

      double width = bitmap.Width;
      double height = bitmap.Height;
      double scale = 1;
      if (MaxWidth > 0 && width > 0)
      {
        scale = Math.Min(scale, MaxWidth / width);
      }
      if (MaxHeight > 0 && height > 0)
      {
        scale = Math.Min(scale, MaxHeight / height);
      }
      return new Image
      {
        Source = bitmap,
        Stretch = Stretch.Uniform,
        Width = width * scale,
        Height = height * scale,
      };
    }

    /// <summary>
    /// Deletes every file of the group folder that no reference counts.
    /// </summary>
    public void DeleteAllUnreferencedImageFiles()
    {
      foreach (string path in Directory.GetFiles(GroupFolderPath))
      {
        string name = Path.GetFileName(path);
        if (!name.Equals(indexFileName, StringComparison.OrdinalIgnoreCase) && !references.ContainsKey(name))
        {
          DeleteFile(name);
        }
      }
    }

    private string GetFreeName(string fileName)
    {
      string name = Path.GetFileNameWithoutExtension(fileName);
      string extension = Path.GetExtension(fileName);
      string candidate = fileName;
      for (int i = 1; File.Exists(Path.Combine(GroupFolderPath, candidate)) || candidate.Equals(indexFileName, StringComparison.OrdinalIgnoreCase); i++)
      {
        candidate = $"{name}_{i}{extension}";
      }
      return candidate;
    }

    private void DeleteFile(string reference)
    {
      try
      {
        File.Delete(Path.Combine(GroupFolderPath, reference));
      }
      catch (Exception ex)
      {
        MyDbg.WriteLine($"ImageGroup: cannot delete '{reference}': {ex.Message}");
      }
    }

    private void LoadIndex()
    {
      string path = Path.Combine(GroupFolderPath, indexFileName);
      if (!File.Exists(path))
      {
        return;
      }
      foreach (string line in File.ReadAllLines(path))
      {
        // the count follows the last ';' (a file name may hold one)
        int sep = line.LastIndexOf(';');
        string[] parts = sep < 0 ? new string[0] : new[] { line.Substring(0, sep), line.Substring(sep + 1) };
        if (parts.Length == 2 && int.TryParse(parts[1], out int count) && count > 0)
        {
          references[parts[0]] = count;
        }
      }
    }

    private void SaveIndex()
    {
      File.WriteAllLines(Path.Combine(GroupFolderPath, indexFileName), references.Select(r => $"{r.Key};{r.Value}"));
    }

    #endregion methods
  }
}
