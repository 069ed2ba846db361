using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZenroLin.Mobile.Core
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// The form the control sits on, or null while it is on none.
        /// </summary>
        public static Form OwnerForm(this Control control)
        {
            return control == null ? null : control.FindForm();
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
        }
    }
}
