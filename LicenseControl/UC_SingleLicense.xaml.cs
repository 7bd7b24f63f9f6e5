using System.Windows.Controls;


namespace LicenseControl
{
  /// <summary>
  /// Panel for LicenseGuiType.Single: a check box and one info line. LicenseGui fills the check
  /// box text and the pre text in GetGui and the info line in UpdateInfoLine.
  /// </summary>
  public partial class UC_SingleLicense : UserControl
  {
    public UC_SingleLicense()
    {
      InitializeComponent();
    }
  }
}
