/*
 * Stacks a MinuteTimeChart above an HourTimeChart in one Grid to pick a camera, an hour and a
 * minute on SelectedDate's day. Each camera id gets an hour-chart row through _cameraid_to_row.
 * That row is assigned to the lowest free index when UpdateHourBlocks first sees the camera, and
 * the mapping is cleared only by ClearRows. Methods taking a camera id skip ids that have no row,
 * except UpdateHourBlocks, which assigns one. Clicks on either chart rebuild SelectedDate from its
 * date plus the selected hour and minute columns, then raise TimeChartClicked for the camera of
 * the selected hour row; the minute chart's size follows the hour chart on load and on every
 * resize.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ValriRen.NVR.UI
{
    public class TimeChart
    {
        public enum ChartType
        {
           HourChart, MinuteChart,All
        }
        /// <summary>
        /// Maps camera id to hour-chart row index; no two cameras share a row, because a row is
        /// handed out only when no entry uses it.
        /// </summary>
        Dictionary<int, int> _cameraid_to_row = new Dictionary<int,int>();
        
      private Grid _main_grid;
      private MinuteTimeChart _minute_chart;
      private HourTimeChart _hour_chart;
      private Grid minute_grid = new Grid();
      private Grid hour_grid = new Grid();

      public DateTime SelectedDate { get; set; }

      public event EventHandler<TimeChartClickedEventArgs> TimeChartClicked;

        /// <summary>
        /// maximum_cameras is passed to HourTimeChart, whose MaximumRows bounds the rows handed out
        /// to cameras.
        /// </summary>
        public TimeChart(Grid grid, int maximum_cameras)
        {
            _main_grid = grid;

            SelectedDate = DateTime.Now;

            RowDefinition rd = new RowDefinition();
            _main_grid.RowDefinitions.Add(rd);
            rd = new RowDefinition();
            _main_grid.RowDefinitions.Add(rd);

            _main_grid.Children.Add(minute_grid);
            _main_grid.Children.Add(hour_grid);

            Grid.SetRow(minute_grid, 0); 
            Grid.SetRow(hour_grid,1);

            hour_grid.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            _minute_chart = new MinuteTimeChart(minute_grid);
            _hour_chart = new HourTimeChart(hour_grid, maximum_cameras);

            _main_grid.SizeChanged += new System.Windows.SizeChangedEventHandler(_main_grid_SizeChanged);
            _hour_chart.HourChartrClicked += new BlockBarGrid.TimeGridClickedDelegate(_hour_chart_HourBarClicked);
            _minute_chart.MinuteChartClicked += new BlockBarGrid.TimeGridClickedDelegate(_minute_chart_MinuteBarClicked);

            // Layout also runs on Loaded, because WPF actual sizes are only measured once the grid
            // has been laid out.
            _main_grid.Loaded += new System.Windows.RoutedEventHandler(_main_grid_Loaded);
        }

        void _main_grid_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateLayout();
        }

        /// <summary>
        /// Minute clicks are ignored until an hour block is selected. For example, selected hour
        /// column 14 and clicked minute column 30 give SelectedDate 14:30:00 on the same day. When
        /// the hour row has no camera (int.MaxValue) the event is skipped, but SelectedDate has
        /// already changed.
        /// </summary>
        void _minute_chart_MinuteBarClicked(object sender, BlockBarGrid.TimeGridEventArgs e)
        {
            if (_hour_chart.GetSelectedBlock() != null)
            {
                SelectedDate = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, _hour_chart.GetSelectedBlock().Column, e.BarContent.Column, 0);

                EventHandler<TimeChartClickedEventArgs> handle = TimeChartClicked;

                if (handle != null)
                {
                    TimeChartClickedEventArgs args = new TimeChartClickedEventArgs();
                    args.SelectedChart = ChartType.MinuteChart;
                    args.CameraID = _GetCameraIDFromRow(_hour_chart.GetSelectedBlock().Row);

                    if (args.CameraID != int.MaxValue)
                    {
                        args.Hour = SelectedDate.Hour;
                        args.Minute = SelectedDate.Minute;
                        args.SelectedDate = SelectedDate;

                        handle(this, args);
                    }
                }

            }
        }

        void _hour_chart_HourBarClicked(object sender, BlockBarGrid.TimeGridEventArgs e)
        {         
                // Takes the current minute selection, or minute 0 when there is none, so clicking
                // hour 9 with no minute selected gives 09:00:00.
                SelectedDate = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, e.BarContent.Column, _minute_chart.GetSelectedBlock() != null ? _minute_chart.GetSelectedBlock().Column : 0, 0);
               
                EventHandler<TimeChartClickedEventArgs> handle = TimeChartClicked;

                if (handle != null)
                {
                    TimeChartClickedEventArgs args = new TimeChartClickedEventArgs();
                    args.SelectedChart = ChartType.HourChart;
                    args.CameraID = _GetCameraIDFromRow(e.BarContent.Row);
                    
                    if (args.CameraID != int.MaxValue)
                    {
                        args.Hour = SelectedDate.Hour;
                        args.Minute = SelectedDate.Minute;
                        args.SelectedDate = SelectedDate;

                        handle(this, args);
                    }
                }
            
        }

       
        /// <summary>
        /// Hour and Minute repeat the values in SelectedDate, and SelectedChart tells which chart
        /// was clicked.
        /// </summary>
        public class TimeChartClickedEventArgs : EventArgs
        {
            public int CameraID { get; set; }
            public int Hour { get; set; }
            public int Minute { get; set; }
            public DateTime SelectedDate { get; set; }
            public ChartType SelectedChart { get; set; }
        }

        /// <summary>
        /// Returns int.MaxValue when no camera owns the row; the click handlers use that value to
        /// suppress the event.
        /// </summary>
        int _GetCameraIDFromRow(int row)
        {
            int cameraid = int.MaxValue;

            foreach (int key in _cameraid_to_row.Keys)
            {
                if (_cameraid_to_row[key] == row)
                {
                    cameraid = key;
                    break;
                }
            }
            return cameraid;
        }

        void _main_grid_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            UpdateLayout();
        }

        /// <summary>
        /// Gives the minute chart the height that MinuteTimeChart reports and the width of the hour
        /// chart's inner grid.
        /// </summary>
        public void UpdateLayout()
        {
            _main_grid.RowDefinitions[0].Height = new System.Windows.GridLength(_minute_chart.GetHeight());

            minute_grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            hour_grid.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            minute_grid.Width = _hour_chart.GetInteralGridWidth();
        }

        /// <summary>
        /// Returns 99999 for an unmapped id; callers check _CameraIDExists first or map the id
        /// beforehand.
        /// </summary>
        int _GetRowFromID(int cameraid)
        {
            int row = 99999;
            if(_cameraid_to_row.ContainsKey(cameraid))
                row = _cameraid_to_row[cameraid];

            return row;
        }

        bool _CameraIDExists(int cameraid)
        {
            return _cameraid_to_row.ContainsKey(cameraid);
        }

        /// <summary>
        /// Only HourChart is handled; any other chart type does nothing.
        /// </summary>
        public void EnableBlock(ChartType chart, int hour, int camera_id, bool enable)
        {
            if (_CameraIDExists(camera_id))
            {
               
                if (chart == ChartType.HourChart)
                {
                    _hour_chart.EnableHour(_GetRowFromID(camera_id), hour, enable);
                }
            }
        }

        /// <summary>
        /// Maps the camera to a row if it has none, shows that row, and enables or disables each
        /// hour by index: hours[3] true enables hour 3.
        /// </summary>
        public void UpdateHourBlocks(int camera_id,  bool[] hours)
        {
            _AddToNextAvailableRow(camera_id);
            
            for (int i = 0; i < hours.Length; i++)
            {
                _hour_chart.ShowRow(_GetRowFromID(camera_id));
                _hour_chart.EnableHour(_GetRowFromID(camera_id), i, hours[i]);
            }
           
        }

        public void UpdateHourBlocks(Dictionary<int,bool[]> hours)
        {
            foreach(int key in hours.Keys)
            {
                UpdateHourBlocks(key, hours[key]);
            }
        }

        /// <summary>
        /// Picks the lowest row index below MaximumRows that no camera uses; with rows 0 and 2
        /// taken, a new camera gets row 1. An id that already has a row keeps it.
        /// </summary>
        void _AddToNextAvailableRow(int camera_id)
        {
            if (!_cameraid_to_row.ContainsKey(camera_id))
            {
                for (int i = 0; i < _hour_chart.MaximumRows; i++)
                {
                    bool exists = false;
                    foreach (int key in _cameraid_to_row.Keys)
                    {
                        exists = (i == _cameraid_to_row[key]);

                        if (exists)
                        {
                            break;
                        }
                    }

                    if (!exists)
                    {
                        _cameraid_to_row[camera_id] = i;
                        break;
                    }
                }
                
            }
        }

        /// <summary>
        /// Sets the content on hours marked true and clears it, with null, on the rest.
        /// </summary>
        public void SetHourToolTip(bool[] hours, int camera_id, object wpf_content)
        {
            for (int i = 0; i < hours.Length; i++)
            {
                if (hours[i])
                    SetHourToolTip(camera_id, i, wpf_content);
                else
                    SetHourToolTip(camera_id, i, null);
            }
        }

        /// <summary>
        /// Minute i goes to column i of the minute chart's only row, 0, so the minute bar is shared
        /// by all cameras.
        /// </summary>
        public void UpdateMinuteBlocks( bool[] minutes)
        {
           
                for (int i = 0; i < minutes.Length; i++)
                {
                    _minute_chart.EnableMinute(0, i, minutes[i]);
                }
            
        }

       

        /// <summary>
        /// A new bool array is all false, so this disables all 24 hours on every row, mapped or
        /// not; the camera mapping is kept.
        /// </summary>
        public void ClearHourBlocks()
        {
            bool[] disable_all_hours = new bool[24];
            disable_all_hours.Initialize();

            for (int row = 0; row < _hour_chart.MaximumRows; row++)
            {
                for (int i = 0; i < disable_all_hours.Length; i++)
                {
                    _hour_chart.EnableHour(row, i, disable_all_hours[i]);
                }
            }
        }

        /// <summary>
        /// A new bool array is all false, so this disables all 60 minutes.
        /// </summary>
        public void ClearMinuteBlocks()
        {
            bool[] disable_all_minutes = new bool[60];
            disable_all_minutes.Initialize();


            UpdateMinuteBlocks(disable_all_minutes);
        }

        /// <summary>
        /// Returns null when no hour is selected, and int.MaxValue when the selected row has no
        /// camera, because this uses _GetCameraIDFromRow.
        /// </summary>
        public int? GetSelectedCameraID()
        {
            int? camera_id = null;

            BlockBarGrid.BarContentProperties bar = GetSelectedBlock (ChartType.HourChart);
            if (bar != null)
            {
               camera_id  = _GetCameraIDFromRow(bar.Row);
            }

            return camera_id;
        }

      /// <summary>
      /// Unlike _GetCameraIDFromRow, this returns null rather than int.MaxValue for an unmapped
      /// row.
      /// </summary>
      public  int? GetCameraIDFromRow(int row)
        {
            int? camera_id = null;

            foreach (int key in _cameraid_to_row.Keys)
            {
                if (_cameraid_to_row[key] == row)
                {
                    camera_id = key;
                    break;
                }
            }
            return camera_id;
        }

      /// <summary>
      /// Scans rows in order and, for the first row that has a camera and for which
      /// HasHourInformation returns a value, returns that row index rather than the camera id; with
      /// no such row it returns 0 and never null.
      /// </summary>
      public int? GetFirstRowWithHourData()
      {
          int? camera_id = null;
          int row = 0;
          for (int y = 0; y < _hour_chart.MaximumRows; y++)
          {
              foreach (KeyValuePair<int, int> kv in _cameraid_to_row)
              {
                  if (kv.Value == y)
                  {
                      int? first_visible = _hour_chart.HasHourInformation(y);
                      if (first_visible.HasValue)
                      {
                          camera_id = kv.Key;
                          row = y;
                          break;
                      }
                  }
              }

              if (camera_id.HasValue)
                  break;
          }

          return row;
      }

        /// <summary>
        /// The hour is the column index of the selected hour block.
        /// </summary>
        public int? GetSelectedHour()
        {
            int? hour = null;

            BlockBarGrid.BarContentProperties bar = GetSelectedBlock(ChartType.HourChart);
            if (bar != null)
            {
                hour = bar.Column;
            }

            return hour;
        }

       public int? GetSelectedMinute()
        {
            int? minute = null;

            BlockBarGrid.BarContentProperties bar = GetSelectedBlock(ChartType.MinuteChart);
            if (bar != null)
            {
                minute = bar.Column;
            }

            return minute;
        }

      public void SelectHourBlock(int camera_id, int hour, bool select_next_visible = true)
      {
          SelectBlock(ChartType.HourChart, hour, camera_id, select_next_visible);
      }

       /// <summary>
       /// Needs a selected hour block; the camera of that block only serves to pass the existence
       /// check in SelectBlock, since the minute chart has one row.
       /// </summary>
       public void SelectMinuteBlock(int minute, bool select_next_visible = true)
        {
            BlockBarGrid.BarContentProperties bar = GetSelectedBlock(ChartType.HourChart);
            if (bar != null)
            {
                int camera_id = _GetCameraIDFromRow(bar.Row);
                SelectBlock(ChartType.MinuteChart, minute, camera_id, select_next_visible);
            }
      }

      /// <summary>
      /// Selecting in either chart also refreshes SelectedDate's hour and minute from the current
      /// selections.
      /// </summary>
      public void SelectBlock(ChartType chart_type, int column, int camera_id, bool select_next_visible)
      {
          if (_CameraIDExists(camera_id))
          {
              switch (chart_type)
              {
                 
                  case ChartType.HourChart:
                      _hour_chart.SelectHour(column, _GetRowFromID(camera_id),select_next_visible);

                      if (_hour_chart.GetSelectedBlock() != null)
                          SelectedDate = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, _hour_chart.GetSelectedBlock().Column, _minute_chart.GetSelectedBlock() != null ? _minute_chart.GetSelectedBlock().Column : 0, 0);
                      
                      break;
                  case ChartType.MinuteChart:
                      _minute_chart.SelectMinute(column, 0, select_next_visible);
                      
                      // The hour comes from the hour chart's selected block, which
                      // SelectMinuteBlock has found to exist before calling here.
                      if (_minute_chart.GetSelectedBlock() != null)
                          SelectedDate = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, _hour_chart.GetSelectedBlock().Column, _minute_chart.GetSelectedBlock().Column, 0);
                     
                      break;
              }
          }
      }

      /// <summary>
      /// ChartType.All clears both charts.
      /// </summary>
      public void ClearSelectedBlock(ChartType chart_type)
      {
          switch (chart_type)
          {
              case ChartType.MinuteChart:
                  _minute_chart.ClearSelectedBlock();
                  break;
              case ChartType.HourChart:
                  _hour_chart.ClearSelectedBlock();
                  break;
              case ChartType.All:
                  _hour_chart.ClearSelectedBlock();
                  _minute_chart.ClearSelectedBlock();
                  break;
          }
      }

      /// <summary>
      /// ChartType.All has no case here, so it returns null.
      /// </summary>
      public BlockBarGrid.BarContentProperties GetSelectedBlock (ChartType chart_type)
      {
          BlockBarGrid.BarContentProperties bar = null;

          switch (chart_type)
          {
              case ChartType.MinuteChart:
                  bar = _minute_chart.GetSelectedBlock();
                  break;
              case ChartType.HourChart:
                  bar = _hour_chart.GetSelectedBlock();
                  break;
          }

          return bar;
      }

        /// <summary>
        /// Returns an empty string when the id has no row.
        /// </summary>
        public string GetCameraName(int camera_id)
        {
            string name = string.Empty;

            if (_CameraIDExists(camera_id))
            {
                name = _hour_chart.GetRowTitle(_GetRowFromID(camera_id));
            }

            return name;
        }

        /// <summary>
        /// Null or empty names are ignored, so the current row title stays.
        /// </summary>
        public void SetCameraName(int camera_id, string name)
        {
            if (_CameraIDExists(camera_id))
            {
                if (!string.IsNullOrEmpty(name))
                    _hour_chart.SetRowTitle(_GetRowFromID(camera_id), name);
            }
        }

        public void SetCameraName(Dictionary<int, string> names)
        {
            foreach (int key in names.Keys)
            {
                SetCameraName(key, names[key]);
            } 
        }

       public void SetCameraNameToolTip(int camera_id, object wpf_content)
        {
            if (_CameraIDExists(camera_id))
                _hour_chart.SetRowTitleToolTip(_GetRowFromID(camera_id), wpf_content);
        }

       public void SetHourToolTip(int camera_id, int hour, object wpf_content)
       {
           if (_CameraIDExists(camera_id))
               _hour_chart.SetHourToolTip(_GetRowFromID(camera_id), hour, wpf_content);
       }

        public void HideHourRow(int camera_id)
        {
            if (_CameraIDExists(camera_id))
            {
                _hour_chart.HideRow(_GetRowFromID(camera_id));
            }
        }

        public void ShowHourRow(int camera_id)
        {
            if (_CameraIDExists(camera_id))
                _hour_chart.ShowRow(_GetRowFromID(camera_id));
        }

        /// <summary>
        /// Hides every row that no camera maps to; rows that are mapped keep their current
        /// visibility.
        /// </summary>
        public void HideUnassignedHourRows()
        {
          
                for (int i = 0; i < _hour_chart.MaximumRows; i++)
                {
                    bool has_row = false;
                    foreach (int key in _cameraid_to_row.Keys)
                    {
                        has_row = _cameraid_to_row[key] == i;

                        if (has_row) { break; }
                    }

                    if (!has_row)
                        _hour_chart.HideRow(i);

                }
            
        }

        /// <summary>
        /// Hides all rows and forgets every mapping, so the next UpdateHourBlocks assigns rows from
        /// 0 again.
        /// </summary>
        public void ClearRows()
        {
            for (int i = 0; i < _hour_chart.MaximumRows; i++)
            {
                _hour_chart.HideRow(i);
            }

            _cameraid_to_row.Clear();
        }
    }
}
