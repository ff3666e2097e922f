/*
 * Builds a two-row time chart inside a given WPF Grid: a minute chart in the top row and, below
 * it, an hour chart with one row per camera. Callers address blocks by chart type, hour or minute
 * column, and camera row. This class forwards those calls to the hour or minute chart and
 * re-raises their click events with itself as sender. Layout is recalculated when the host grid
 * loads and whenever it resizes, so the minute strip tracks the hour chart's size.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;

using ValriRen.WPF.Utilities;

namespace ValriRen.WPF.UI
{
    public class TimeChart
    {
        public enum ChartType { HourChart, MinuteChart, All }

        private Grid _main_grid = null;
        private Grid minute_grid = new Grid();
        private Grid hour_grid = new Grid();
        private MinuteTimeChart _minute_chart = null;
        private HourTimeChart _hour_chart = null;

        public event BlockBarGrid.TimeGridClickedDelegate HourChartClicked;
        public event BlockBarGrid.TimeGridClickedDelegate MinuteChartClicked;

        /// <summary>
        /// Adds two rows and two child grids to the supplied grid. UpdateLayout later sets
        /// RowDefinitions[0] by index, which assumes the grid had no rows before.
        /// </summary>
        public TimeChart(Grid grid, int maximum_cameras)
        {
            _main_grid = grid;

            RowDefinition rd = new RowDefinition();
            _main_grid.RowDefinitions.Add(rd);

            rd = new RowDefinition();
            _main_grid.RowDefinitions.Add(rd);

            _main_grid.Children.Add(minute_grid);
            _main_grid.Children.Add(hour_grid);

            Grid.SetRow(minute_grid, 0);
            Grid.SetRow(hour_grid, 1);

            hour_grid.VerticalAlignment = VerticalAlignment.Top;
        
            _minute_chart = new MinuteTimeChart(minute_grid);
            _hour_chart = new HourTimeChart(hour_grid, maximum_cameras);

            _main_grid.SizeChanged += new SizeChangedEventHandler(_main_grid_SizeChanged);
            _hour_chart.HourChartrClicked += new BlockBarGrid.TimeGridClickedDelegate(_hour_chart_HourBarClicked);
            _minute_chart.MinuteChartClicked += new BlockBarGrid.TimeGridClickedDelegate(_minute_chart_MinuteBarClicked);
            _main_grid.Loaded += new RoutedEventHandler(_main_grid_Loaded);
        }

        void _main_grid_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateLayout();
        }

        void _minute_chart_MinuteBarClicked(object sender, BlockBarGrid.TimeGridEventArgs e)
        {
            if (MinuteChartClicked != null) MinuteChartClicked(this, e);
        }

        void _hour_chart_HourBarClicked(object sender, BlockBarGrid.TimeGridEventArgs e)
        {
            if (HourChartClicked != null) HourChartClicked(this, e);
        }

        void _main_grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateLayout();
        }

        /// <summary>
        /// Fixes the top row to the minute chart's height and gives the left-aligned minute strip
        /// the hour chart's internal grid width, so the two charts line up.
        /// </summary>
        public void UpdateLayout()
        {
            _main_grid.RowDefinitions[0].Height = new GridLength(_minute_chart.GetHeight());

            minute_grid.HorizontalAlignment = HorizontalAlignment.Left;
            hour_grid.VerticalAlignment = VerticalAlignment.Top;

            minute_grid.Width = _hour_chart.GetInteralGridWidth();
        }

        /// <summary>
        /// Only the hour chart is handled; MinuteChart or All does nothing. Hour and row are passed
        /// to EnableHour in swapped order.
        /// </summary>
        public void EnableBlock(ChartType chart, int hour, int row, bool enable, object state)
        {
           if (chart == ChartType.HourChart)
            {
                _hour_chart.EnableHour(row, hour, enable, state);
            }
        }

        /// <summary>
        /// Each index of hours is an hour column on the given camera row, so a 24-element array
        /// covers a day.
        /// </summary>
        public void UpdateHourBlocks(bool[] hours, int camera, object state )
        {
            for (int count = 0; count < hours.Length; count++)
            {
                _hour_chart.EnableHour(camera, count, hours[count], state);
            }
        }

        /// <summary>
        /// Hours set to true get the content as their tooltip, and the others get null, which
        /// clears any earlier tooltip.
        /// </summary>
        public void SetHourToolTip(bool[] hours, int camera, object wpf_content)
        {
            for (int count = 0; count < hours.Length; count++)
            {
                if (hours[count] == true) SetHourToolTip(camera, count, wpf_content);
                else SetHourToolTip(camera, count, null);
            }
        }

        /// <summary>
        /// The minute chart has a single row, so every minute goes on row 0.
        /// </summary>
        public void UpdateMinuteBlocks(bool[] minutes, object state)
        {
            for (int count = 0; count < minutes.Length; count++)
            {
                _minute_chart.EnableMinute(0, count, minutes[count], state);
            }
        }

         /// <summary>
         /// new bool[24] is already all false, so this disables every hour on rows 0 through 15.
         /// That is sixteen rows, whatever maximum_cameras was.
         /// </summary>
         public void ClearHourBlocks()
        {
            bool[] clear_hours = new bool[24];
            clear_hours.Initialize();

            for (int count = 0; count <= 15; count++)
            {
                UpdateHourBlocks(clear_hours, count, null);
            }

        }

        public void ClearMinuteBlocks()
        {
            bool[] clear_minutes = new bool[60];
            clear_minutes.Initialize();
            UpdateMinuteBlocks(clear_minutes, null);

        }

        public void SelectBlock(ChartType chart_type, int column, int row, bool select_next_visible)
        {
            switch (chart_type)
            {
                case ChartType.HourChart:
                    _hour_chart.SelectHour(column, row, select_next_visible);
                    break;

                case ChartType.MinuteChart:
                    _minute_chart.SelectMinute(column, row, select_next_visible);
                    break;
            }
        }

        public void SelectBlock(DateTime date, int row)
        {
            SelectBlock(date, row, false);
        }

        /// <summary>
        /// Selects the hour column on the camera row and the minute column on the single minute
        /// row. For 14:37 on row 2, that is hour column 14 on row 2 and minute column 37 on row 0.
        /// </summary>
        public void SelectBlock(DateTime date, int row, bool select_next_visible)
        {
            SelectBlock(ChartType.HourChart, date.Hour, row, select_next_visible);
            SelectBlock(ChartType.MinuteChart, date.Minute, 0, select_next_visible);
        }

        public void ClearSelectedBlock(ChartType chart_type)
        {
            switch(chart_type)
            {
                case ChartType.HourChart:
                    _hour_chart.ClearSelectedBlock();
                    break;

                case ChartType.MinuteChart:
                    _minute_chart.ClearSelectedBlock();
                    break;

                case ChartType.All:
                    _hour_chart.ClearSelectedBlock();
                    _minute_chart.ClearSelectedBlock();
                    break;
            }
        }

        /// <summary>
        /// Returns null for ChartType.All, which has no case here.
        /// </summary>
        public BlockBarGrid.BarContentProperties GetSelectedBlock(ChartType chart_type)
        {
            BlockBarGrid.BarContentProperties hours_props = null;

            switch (chart_type)
            {
                case ChartType.HourChart:
                    hours_props = _hour_chart.GetSelectedBlock();
                    break;

                case ChartType.MinuteChart:
                    hours_props = _minute_chart.GetSelectedBlock();
                    break;
            }

            return (hours_props);
        }

        public string GetCameraName(int row)
        {
            return (_hour_chart.GetRowTitle(row));
        }

        /// <summary>
        /// Null or empty names are ignored, so the row keeps its existing title.
        /// </summary>
        public void SetCameraName(int row, string name)
        {
            if (string.IsNullOrEmpty(name) == false) _hour_chart.SetRowTitle(row, name);
        }

        /// <summary>
        /// The list index is the row, so name[0] titles row 0.
        /// </summary>
        public void SetCameraName(List<string> name)
        {
            for (int count = 0; count < name.Count; count++)
            {
                SetCameraName(count, name[count]);
            }
        }

        public void SetCameraName(string [] name)
        {
            for (int count = 0; count < name.Length; count++)
            {
                SetCameraName(count, name[count]);
            }
        }

        public void SetCameraNameToolTip(int row, object wpf_content)
        {
            _hour_chart.SetRowTitleToolTip(row, wpf_content);
        }

        public void SetHourToolTip(int row, int hour, object wpf_content)
        {
            _hour_chart.SetHourToolTip(row, hour, wpf_content);
        }

        public void HideCameraRow(int row)
        {
            _hour_chart.HideRow(row);
        }

        public void ShowCameraRow(int row)
        {
            _hour_chart.ShowRow(row);
        }

    }
}
