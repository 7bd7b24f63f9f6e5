using System.Windows;
using System.Windows.Controls;

namespace SolteLor.LookButtons
{
  /// <summary>
  /// Interaction logic for Save.xaml
  /// </summary>
  public partial class Save : Button
  {
    public Save()
    {
      // InitializeComponent loads the XAML that gives this button its look.
      InitializeComponent();
    }
  }
}
