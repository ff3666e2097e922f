// Stand-in for the Extended WPF Toolkit's editor interface: a property marked [Editor(typeof(E), typeof(E))]
// is edited by the element E.ResolveEditor returns.
using System.Windows;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
    public interface ITypeEditor
    {
        FrameworkElement ResolveEditor(PropertyItem propertyItem);
    }
}
