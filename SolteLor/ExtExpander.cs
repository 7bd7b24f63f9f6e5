/*
 * Expander whose registered Expanded and Collapsed handlers can be bypassed: IsExpandedNoEvents
 * detaches them, sets IsExpanded and reattaches them, so code can change the state without running
 * them.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolteLor
{
    public class ExtExpander : Expander
    {
        private RoutedEventHandler expandedNoEvents;
        private RoutedEventHandler collapsedNoEvents;

        public RoutedEventHandler ExpandedNoEvents
        {
            set
            {
                expandedNoEvents = value;
                Expanded += value;
            }
        }

        public RoutedEventHandler CollapsedNoEvents
        {
            set
            {
                collapsedNoEvents = value;
                Collapsed += value;
            }
        }

        public bool IsExpandedNoEvents
        {
            get => IsExpanded;
            set
            {
                // Both handlers must have been assigned first, since routed-event add and remove
                // reject null; only the latest handler given to each setter is detached.
                Collapsed -= collapsedNoEvents;
                Expanded -= expandedNoEvents;
                IsExpanded = value;
                Collapsed += collapsedNoEvents;
                Expanded += expandedNoEvents;
            }
        }

        public ExtExpander() : base()
        {
        }
    }
}
