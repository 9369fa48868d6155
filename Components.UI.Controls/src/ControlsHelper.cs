using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace Components.UI.Controls
{
    public static class ControlsHelper
    {
        /// <summary>
        /// Walks up from start through logical parents, visual parents and templated parents to
        /// the first element of type T, and calls the action with it.
        /// </summary>
        public static void FindSpecificParentOrTemplatedParentAndDoAction<T>(DependencyObject start, Action<T> action) where T : DependencyObject
        {
            for (DependencyObject current = start; current != null; current = ParentOf(current))
            {
                if (current is T found)
                {
                    action(found);
                    return;
                }
            }
        }

        /// <summary>
        /// Walks up from start to the first element of type T with that name, and calls the action with it.
        /// </summary>
        public static void FindSpecificParentByNameAndDoAction<T>(DependencyObject start, string name, Action<T> action) where T : FrameworkElement
        {
            for (DependencyObject current = start; current != null; current = ParentOf(current))
            {
                if (current is T found && found.Name == name)
                {
                    action(found);
                    return;
                }
            }
        }

        /// <summary>
        /// Calls the action for every element of type T below root, in visual tree order.
        /// </summary>
        public static void FindAllCntrlsOfTypeTAndDoAction<T>(DependencyObject root, Action<T> action) where T : DependencyObject
        {
            if (root == null) return;
            int count = root is Visual ? VisualTreeHelper.GetChildrenCount(root) : 0;
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                if (child is T found) action(found);
                FindAllCntrlsOfTypeTAndDoAction(child, action);
            }
        }

        private static DependencyObject ParentOf(DependencyObject current)
        {
            return LogicalTreeHelper.GetParent(current)
                ?? (current is Visual ? VisualTreeHelper.GetParent(current) : null)
                ?? (current as FrameworkElement)?.TemplatedParent;
        }
    }

    public static class cEventHelper
    {
        /// <summary>
        /// Detaches every handler from the events and delegate fields that the object's own
        /// assembly declares on it, in its class and the base classes of that assembly.
        /// </summary>
        public static void RemoveAllEventHandlers(object obj)
        {
            Assembly own = obj.GetType().Assembly;
            for (Type type = obj.GetType(); type != null && type.Assembly == own; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType)) field.SetValue(obj, null);
                }
            }
        }
    }
}
