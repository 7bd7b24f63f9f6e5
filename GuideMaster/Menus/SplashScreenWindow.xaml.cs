/*
 * Splash window whose two properties read and write its status and version text blocks directly,
 * so callers set the shown text through them.
 */
using MyDebug;
using System.Windows;

namespace GuideMaster.Menus
{
    /// <summary>
    /// Interaction logic for SplashScreenWindow.xaml
    /// </summary>
    public partial class SplashScreenWindow : Window
    {
        public SplashScreenWindow()
        {
            InitializeComponent();
        }

        public string StatusText { get => StatusTextBlock.Text; set => StatusTextBlock.Text = value; }
        public string VersionText { get => VersionTextBlock.Text; set => VersionTextBlock.Text = value; }



    }
}
