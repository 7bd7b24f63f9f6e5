/*
 * Shows the big status view for a BigStatus object, binds to that object and embeds an image
 * assistant panel whose expanded state is written back to the global settings. Button clicks and
 * the selected-tightening query are passed on to Global.menuExecution. When a double animation
 * completes, the owning BigStatus closes with the animation close reason.
 */
namespace GuideMaster
{
    using GuideMaster.ImageAssistant;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for BigStatus_UserControl.xaml.
    /// </summary>
    public partial class BigStatus_UserControl : UserControl
    {
        public AssistControl assistControl;
        private BigStatus bigStatus;

        public BigStatus_UserControl(BigStatus bs)
        {
            this.bigStatus = bs;
            // DataContext is set before InitializeComponent, so the XAML bindings see bs from the
            // start.
            this.DataContext = bs;
            this.InitializeComponent();

            // The lambda stores each expand or collapse of the assistant in the settings, so the
            // next instance starts in the same state.
            this.assistControl = new AssistControl(
                                                Global.settings.ImageAssistantEnabled,
                                                Global.settings.ImageAssistantBigStatusIsExpanded,
                                                (sender, e) => Global.settings.ImageAssistantBigStatusIsExpanded = e.IsExpanded
                                                );
            this.assistControl.AssistGuiColumn = Image_ColumnDefinition;
            // The selected tightening is passed as a delegate, so the assistant gets the current
            // selection from Global.menuExecution each time it calls it, not a value fixed at
            // construction.
            this.assistControl.Init(
                Main_Grid, 
                Assistant_Grid,
                Assistant_GridSplitter, 
                Global.imageAssistantImageGroup,
                GetSelectedTightening);
            this.assistControl.MarkerEditable = false;
            this.assistControl.IsInBigStatus = true;
        }

        private GmTightening GetSelectedTightening()
        {
            return Global.menuExecution.GetSelectedTightening();
        }

        private void SkipTightening_Click(object sender, RoutedEventArgs e)
        {
            Global.menuExecution.SkipTightening_Click(sender, e);
        }

        private void StopExecution_Click(object sender, RoutedEventArgs e)
        {
            Global.menuExecution.StopExecution_Click(sender, e);
        }

        private void DoubleAnimation_Completed(object sender, EventArgs e)
        {
            // The reason is set before Close, so code that runs during closing reads Animation.
            this.bigStatus.closeReason = BigStatus.CloseReason.Animation;
            this.bigStatus.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A Hidden visibility from the settings is applied once the control has loaded.
            if (this.assistControl.AssistVisibility == AssistControl.ImageAssistantVisibilities.Hidden)
            {
                this.assistControl.Hide();
            }
        }
    }
}
