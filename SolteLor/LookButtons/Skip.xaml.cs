using System.Windows;
using System.Windows.Controls;

namespace SolteLor.LookButtons
{
  /// <summary>
  /// Interaction logic for Skip.xaml
  /// </summary>
  public partial class Skip : Button
  {
    public Skip()
    {
      // InitializeComponent loads the XAML that gives this button its look.
      InitializeComponent();
    }
  }
}
