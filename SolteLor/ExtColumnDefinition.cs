/*
 * ColumnDefinition with a Visibility setting that collapses the column by zeroing Width and
 * MinWidth, and restores the values it saved while the column was visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SolteLor
{
    public class ExtColumnDefinition : ColumnDefinition
    {
        private Visibility _visibility;
        private GridLength visibleWidth;
        private double visibleMinWidth;

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                // Saves the sizes only while currently Visible, so collapsing twice does not
                // overwrite them with zeros; Visible is the enum default, so the first change
                // saves the starting sizes, and Hidden saves without changing the width.
                if (_visibility == Visibility.Visible)
                {
                    visibleWidth = Width;
                    visibleMinWidth = MinWidth;
                };
                if (value == Visibility.Collapsed)
                {
                    MinWidth = 0;
                    Width = new GridLength(0);
                };
                if (value == Visibility.Visible)
                {
                    MinWidth = visibleMinWidth;
                    Width = visibleWidth;
                };


                _visibility = value;
            }
        }

        public ExtColumnDefinition() : base()
        {
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.Loaded += ColumnDefinition_Loaded;
        }

        private void ColumnDefinition_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
