/*
 * Holds one row of a MsgBox layout: a left element and an optional right element. With no right
 * element, the left one spans both columns. When a right element exists, any change to its
 * visibility or enabled state is copied onto the left element, which is found through the owning
 * box's lineList.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MsgBoxDialog
{
    internal class Line
    {
        internal FrameworkElement leftElement;
        internal FrameworkElement rightElement;
        internal int leftColumnSpan;
        internal MsgBox msgBox;
        internal string lineHeight;

        internal Line(MsgBox box, FrameworkElement left) : this(box, left, null)
        {
        }

        internal Line(MsgBox box, FrameworkElement left, FrameworkElement right)
        {
            this.msgBox = box;

            this.leftElement = left;
            this.rightElement = right;

            // Example: a lone label gets span 2, while a label paired with a text box gets span 1
            // so the box fills column two.
            leftColumnSpan = (right == null) ? 2 : 1;

            if ( right != null )
            {
                right.IsVisibleChanged += Right_IsVisibleChanged;
                right.IsEnabledChanged += Right_IsEnabledChanged;
            }
        }

        private void Right_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement right = (FrameworkElement)sender;
            FrameworkElement left = GetLeftFromRight(right);
            if ( left == null )
            {
                return;
            }
            left.IsEnabled = right.IsEnabled;
        }

        private void Right_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement right = (FrameworkElement)sender;
            FrameworkElement left = GetLeftFromRight(right);
            if ( left == null )
            {
                return;
            }
            // This copies Visibility, not IsVisible, so a Collapsed or Hidden right element gives
            // its partner the same value.
            left.Visibility = right.Visibility;
        }

        private FrameworkElement GetLeftFromRight(FrameworkElement right)
        {
            // Matches by element, so the first Line in lineList that holds this right element
            // supplies the partner. If no Line in the list holds it, the change is not mirrored.
            Line line = msgBox.lineList.FirstOrDefault(l => l.rightElement != null && l.rightElement.Equals(right));
            if (line == null )
            {
                return null;
            }
            return line.leftElement;
        }
    }
}
