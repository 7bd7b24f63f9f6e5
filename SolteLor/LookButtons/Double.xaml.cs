using System.Windows;
using System.Windows.Controls;

namespace SolteLor.LookButtons
{
  /// <summary>
  /// Interaction logic for Double.xaml
  /// </summary>
  public partial class Double : Button
  {
    public Double()
    {
      // InitializeComponent applies the XAML markup that styles this button.
      InitializeComponent();
    }
  }
}
