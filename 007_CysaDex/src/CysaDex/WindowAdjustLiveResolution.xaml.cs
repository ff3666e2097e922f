/*
 * Slider dialog from 1 to 10 that shows each value in a label and reports it as a whole number to
 * listeners of ResolutionValueChanged. The caller sets Resolution before the window loads. On load
 * the slider starts at 4 and moves to Resolution only when it lies in range, so a Resolution of 0
 * or 12 leaves it at 4.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CysaDex
{
	public partial class WindowAdjustLiveResolution : Window
	{
		public int Resolution { get; set; }

		public event EventHandler<ResolutionEventArgs> ResolutionValueChanged;

		int _minimum_value = 1;
		int _maximum_value = 10;

		public WindowAdjustLiveResolution()
		{
			this.InitializeComponent();

			Loaded += new RoutedEventHandler( WindowAdjustLiveResolution_Loaded );
		}

		private void WindowAdjustLiveResolution_Loaded(object sender, RoutedEventArgs e)
		{
			SliderResolution.Minimum = _minimum_value;
			SliderResolution.Maximum = _maximum_value;
			SliderResolution.SmallChange = 1;
			SliderResolution.LargeChange = 1;
			SliderResolution.Value = 4;

			if( Resolution <= _maximum_value && Resolution >= _minimum_value )
			{
				SliderResolution.Value = Resolution;
			}
		}

		public class ResolutionEventArgs
		{
			public int Resolution { get; set; }
		}

		private void SliderResolution_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
        LabelSliderValue.Content = Convert.ToInt32( SliderResolution.Value ).ToString();
	
        // Taking a local copy of the delegate means a handler removed between the null check and
        // the call cannot cause a null invocation.
        EventHandler<ResolutionEventArgs> handler = this.ResolutionValueChanged;

			if( handler != null )
			{ 
			   ResolutionEventArgs args = new ResolutionEventArgs();
			   args.Resolution = Convert.ToInt32( SliderResolution.Value );
            handler( this, args);
			}
		}

		private void ButtonClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
