using System.Windows;
using System.Windows.Controls;

namespace SolteLor.LookButtons
{
  /// <summary>
  /// Interaction logic for Select.xaml
  /// </summary>
  public partial class Select : Button
  {
    public Select()
    {
      // InitializeComponent loads the XAML that gives this button its look.
      InitializeComponent();
    }
  }
}
