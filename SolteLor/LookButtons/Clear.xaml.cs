using System.Windows;
using System.Windows.Controls;

namespace SolteLor.LookButtons
{
  /// <summary>
  /// Interaction logic for Clear.xaml
  /// </summary>
  public partial class Clear : Button
  {
    public Clear()
    {
      // InitializeComponent loads the XAML that defines this button's appearance.
      InitializeComponent();
    }
  }
}
