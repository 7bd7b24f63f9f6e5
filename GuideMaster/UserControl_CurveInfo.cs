/*
 * Code-behind for a WPF control that only loads its XAML content; when shown in the designer it
 * returns right after loading it.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;

using SolteLor;
using AlredorBasics;


using MyDebug;

namespace GuideMaster
{
  /// <summary>
  /// Interaction logic for UserControl_CurveInfo.xaml
  /// </summary>
  public partial class UserControl_CurveInfo : UserControl
  {
    public UserControl_CurveInfo()
    {
      InitializeComponent();

      if (DesignerProperties.GetIsInDesignMode(this))
      {
        return;
      }
    }
  }
}
