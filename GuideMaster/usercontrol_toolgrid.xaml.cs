/*
 * A user control that exposes its tools grid through the public dataGrid field. In the designer
 * the constructor returns early, so dataGrid stays null and initActive stays true.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using SolteLor;
using MyDebug;
using SolteLor.Helper;
using OpenProtocolInterpreter.Tightening;

namespace GuideMaster
{
    public partial class UserControl_ToolGrid : UserControl
    {
        public DataGrid dataGrid;
        /// <summary>
        /// This is set true for the duration of InitializeComponent and cleared once dataGrid is
        /// assigned.
        /// </summary>
        private bool initActive;

        #region Constructor
        public UserControl_ToolGrid()
        {
            initActive = true;
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            dataGrid = this.DataGridTools;
            initActive = false;
        }
        #endregion

        #region Events
        private void DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
        }
        #endregion Events
    }
}
