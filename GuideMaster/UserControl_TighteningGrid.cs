/*
 * Wraps the tightenings DataGrid from its XAML and exposes it through the public dataGrid field,
 * which stays null in the designer because the constructor returns before assigning it.
 */
using SolteLor;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace GuideMaster
{
  /// <summary>
  /// Interaction logic for UserControl_TighteningGrid.xaml
  /// </summary>
  public partial class UserControl_TighteningGrid : UserControl
  {
    public DataGrid dataGrid;
    private bool initActive;


    public UserControl_TighteningGrid()
    {
      initActive = true;
      InitializeComponent();

      if (DesignerProperties.GetIsInDesignMode(this))
      {
        return;
      }

      dataGrid = DataGridTightenings;
      initActive = false;
    }
  }
}
