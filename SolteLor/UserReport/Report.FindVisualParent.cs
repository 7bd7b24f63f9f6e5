using System.Windows;

namespace SolteLor.UserReport
{
    public partial class Report
    {
        /// <summary>
        /// Typed form of FindVisualParent(Type, DependencyObject): the nearest visual parent of
        /// exactly type T, or null.
        /// </summary>
        public T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            return FindVisualParent(typeof(T), child) as T;
        }
    }
}
