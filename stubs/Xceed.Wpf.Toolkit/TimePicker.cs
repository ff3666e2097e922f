// Stand-in for the Extended WPF Toolkit's TimePicker: a text box in which the user edits the time of
// Value; only the members the suite uses.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.PropertyGrid")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Shows the time of Value as HH:mm:ss; a time typed by the user replaces the time of day and keeps the date.
    /// </summary>
    public class TimePicker : ContentControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(TimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, _OnValueChanged));

        private readonly TextBox _text_box = new TextBox();

        public TimePicker()
        {
            _text_box.LostFocus += (sender, e) => _ReadText();
            Content = _text_box;
        }

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void _OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker picker = (TimePicker)d;
            DateTime? value = (DateTime?)e.NewValue;
            picker._text_box.Text = value.HasValue ? value.Value.ToString("HH:mm:ss", CultureInfo.InvariantCulture) : string.Empty;
        }

        private void _ReadText()
        {
            TimeSpan time_of_day;
            if (TimeSpan.TryParse(_text_box.Text, CultureInfo.InvariantCulture, out time_of_day) && time_of_day < TimeSpan.FromDays(1))
            {
                DateTime date = Value.HasValue ? Value.Value.Date : DateTime.Today;
                Value = date + time_of_day;
            }
            else
            {
                _OnValueChanged(this, new DependencyPropertyChangedEventArgs(ValueProperty, null, Value));
            }
        }
    }
}
