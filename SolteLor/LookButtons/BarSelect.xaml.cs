using System.Windows;
using System.Windows.Controls;

namespace SolteLor.LookButtons
{
  /// <summary>
  /// Interaction logic for BarSelect.xaml
  /// </summary>
  public partial class BarSelect : Button
  {
    public BarSelect()
    {
      // InitializeComponent loads the XAML that gives this button its look.
      InitializeComponent();
    }
  }
}
