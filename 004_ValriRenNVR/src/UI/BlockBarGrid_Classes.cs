/*
 * Declares the types BlockBarGrid works with: the click delegate and its event arguments, the
 * position record stored in each element's tag, the element-type choice, and the style objects
 * whose constructors set the defaults Draw reads. The style objects are plain property bags, so
 * changing them after Draw does not restyle elements already drawn, although the later selection
 * and highlight code reads the current colours.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValriRen.NVR.UI
{
    public partial class BlockBarGrid
    {
        public delegate void TimeGridClickedDelegate(object sender, TimeGridEventArgs e);

        /// <summary>
        /// Carries the tag of the clicked element, which for both bar types holds an empty
        /// RowLabelContent.
        /// </summary>
        public class TimeGridEventArgs : EventArgs
        {
            public BarContentProperties BarContent {get; set;}

            public TimeGridEventArgs()
            {
            }
        }

        /// <summary>
        /// Stored in element tags: Column and Row give the cell position, or, for a row label, the
        /// first label column; RowLabelContent is filled only for labels and ElementName only for
        /// cells.
        /// </summary>
        public class BarContentProperties
        {
            public int Row { get; set; }
            public int Column { get; set; }
            public string RowLabelContent { get; set; }
            public string ElementName { get; set; }

            public BarContentProperties()
            {
                Row = 0;
                Column = 0;
                RowLabelContent = string.Empty;
                ElementName = string.Empty;
            }
        }

        public enum ElementType
        {
            BlockBar, TextBar
        }


        /// <summary>
        /// By default labels are visible over three columns with no configured text, so every row
        /// falls back to a "Camera" name.
        /// </summary>
        public class RowLabelStyleParameters
        {
            public int ColumnSpan { get; set; }

            public bool Visible { get; set; }

            public string[] Content { get; set; }

            public SolidColorBrush BackColour { get; set; }

            public SolidColorBrush ForeColour { get; set; }

            public Thickness Margin { get; set; }

            public RowLabelStyleParameters()
            {
                ColumnSpan = 3;
                Visible = true;
                Content = new string[0];
                BackColour = Brushes.Transparent;
                Margin = new Thickness(1);
                ForeColour = Brushes.Black;
            }
        }

        public class BarStyleParamaters
        {
            public SolidColorBrush BackColour { get; set; }

            public Thickness Margin { get; set; }

            public BarStyleParamaters()
            {
                BackColour = Brushes.Gray;
                Margin = new Thickness(1);
            }
        }

        /// <summary>
        /// With the defaults, ContentInterval 1 draws a label in every column, and
        /// ContentColumnSpan 2 lets each label extend into the next column.
        /// </summary>
        public class TextBarStyleParamaters : BarStyleParamaters
        {
            public string[] Content { get; set; }

            public int ContentColumnSpan { get; set; }

            public SolidColorBrush ContentBackColour { get; set; }

            public SolidColorBrush ContentForeColour { get; set; }

            public int ContentInterval { get; set; }

            public TextBarStyleParamaters()
            {
                Content = new string[0];
                ContentColumnSpan = 2;
                ContentBackColour = Brushes.White;
                ContentForeColour = Brushes.Black;
                ContentInterval = 1;
            }
        }

        /// <summary>
        /// BlockBackColour fills unselected blocks, BlockSelectedColour marks the selected one, and
        /// BlockOutline is the stroke of each block.
        /// </summary>
        public class BlockBarStyleParameters : BarStyleParamaters
        {
            public SolidColorBrush BlockBackColour { get; set; }

            public SolidColorBrush BlockOutline { get; set; }

            public SolidColorBrush BlockSelectedColour { get; set; }


            public BlockBarStyleParameters()
            {
                BlockBackColour =Brushes.Green;
                BlockOutline = Brushes.White;
                BlockSelectedColour = Brushes.Red; 
            }
        }

        /// <summary>
        /// Grid lines are off by default; the inherited BackColour and Margin style the per-row
        /// background bars.
        /// </summary>
        public class GridLinesStyleParameters : BarStyleParamaters
        {
            public bool Visible { get; set; }

            public bool IncludeRowLabels { get; set; }

            public bool HighLightSelectedRow { get; set; }

            public SolidColorBrush HighLightSelectedRowColour { get; set; }


            public GridLinesStyleParameters()
            {
                Visible = false;
                IncludeRowLabels = true;
                HighLightSelectedRow = false;
                HighLightSelectedRowColour = Brushes.DarkGray;
            }
        }
    }
}
