using System.Windows.Controls;

namespace SolteLor
{
    // ************************************************************************
    public partial class LookButton : Button
    {
        // --------------------------------------------------------------------
        /// <summary>
        /// Other name of Look, as the callers' XAML writes it (ButtonType="Menu").
        /// </summary>
        public ButtonLook ButtonType
        {
            get => Look;
            set => Look = value;
        }
    }
}
