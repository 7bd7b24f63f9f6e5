/*
 * Checkbox that can show its label to the left of the box by switching the whole control to
 * right-to-left flow. To keep that mirroring from reversing the label, plain string content is
 * replaced at initialization by a left-to-right TextBlock, and a local style sets Path elements,
 * such as the check mark, back to left-to-right.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SolteLor
{
    public class CheckBoxExt : CheckBox
    {
        public enum LabelSides { Right, Left }

        LabelSides _labelSide;
        public LabelSides LabelSide
        {
            get { return _labelSide; }
            set
            {
                // Update runs only on a real change; the default Right already matches the
                // left-to-right layout.
                if (value != _labelSide)
                {
                    _labelSide = value;
                    Update();
                }
            }
        }


        // see http://stackoverflow.com/questions/4610436/the-radiobutton-larger-indicator-is-used-when-the-control-is-not-right-to-left

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // This runs after markup has set properties, so these values replace any Margin or
            // VerticalContentAlignment given there.
            Margin = new Thickness(4);
            VerticalContentAlignment = VerticalAlignment.Center;

            var text = Content as string;
            if (text != null)
            {
                Content = new TextBlock() { Text = text, FlowDirection = FlowDirection.LeftToRight };

                Setter setter = new Setter(FlowDirectionProperty, FlowDirection.LeftToRight);
                Style style = new Style(typeof(Path));
                style.Setters.Add(setter);
                Resources[typeof(Path)] = style;

                // At initialization Update is only called when the content was text.
                Update();
            }
        }
        void Update()
        {
            // Stretching for Left lets the box sit at the far edge of the available width, with
            // the label before it.
            if (LabelSide == CheckBoxExt.LabelSides.Left)
            {
                FlowDirection = FlowDirection.RightToLeft;
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            }
            else
            {
                FlowDirection = FlowDirection.LeftToRight;
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            }
        }
    }
}
