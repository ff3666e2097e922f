/*
 * Chooses between two grid detail templates depending on whether a row carries a list of detail
 * values.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarvoDor
{
    public class GridDetailsTemplateSelector : DataTemplateSelector
    {
        #region Properties
        public DataTemplate DetailListTemplate { get; set; }

        public DataTemplate DetailListTemplateEmpty { get; set; }
        #endregion Properties

        #region Overrides
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            SystemDetailsDataItem data_item = item as SystemDetailsDataItem;
            // The base selection is replaced in both branches below.
            DataTemplate template = base.SelectTemplate(item, container);

            // The item must be a SystemDetailsDataItem; any other type leaves data_item null and
            // this line throws.
            if (data_item.DetailsList != null)
            {
                template = DetailListTemplate;
            }
            else
            {
                template = DetailListTemplateEmpty;
            }

            return template;
        }
        #endregion Overrides
    }
}
