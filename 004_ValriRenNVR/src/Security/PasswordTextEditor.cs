using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace ValriRen.NVR.Security
{
    /// <summary>
    /// Property grid editor that shows a text property in a PasswordBox.
    /// </summary>
    public class PasswordTextEditor : ITypeEditor
    {
        #region ITypeEditor

        /// <summary>
        /// A PasswordBox that starts with the property's value and writes each change back to it.
        /// </summary>
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            PasswordBox password_box = new PasswordBox();
            password_box.Password = (propertyItem.Value as string) ?? string.Empty;
            password_box.PasswordChanged += (sender, e) => propertyItem.Value = password_box.Password;
            return password_box;
        }

        #endregion
    }
}
