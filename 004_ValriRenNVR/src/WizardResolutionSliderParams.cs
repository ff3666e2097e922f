/*
 * Holds the settings for a video resolution slider in a setup wizard, as an
 * ApplicationConfigurationObject subclass that the property grid window can display and edit. The
 * constructor sets ten tick positions and adds one list entry per tick.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using AlraNia;

namespace ValriRen.NVR
{
    /// <summary>
	/// Wizard class containing video resolution slider params.
	/// </summary>
    [Serializable]
    public class WizardResolutionSliderParams : ApplicationConfigurationObject
    {
        [Category( "1.General" ),
        DisplayName( "Maximum Selections" ),
        Description( "The number of tick positions on the slider." )]
        public int MaximumValues 
        { 
            get; 
            set; 
        }

        [Category( "2.Options" ),
        DisplayName( "Record Resolution" ),
        Description( "Recording Resolution" ),
        ItemsSource( typeof( ResolutionItemsSource ) )]
        public List<String> Resolutions 
        { 
            get; 
            set; 
        }

        public WizardResolutionSliderParams()
        {
            this.MaximumValues = 10;

            this.Resolutions = new List<string>();
            // The list length is tied to MaximumValues only here: with 10 ticks it gets 10
            // entries, and setting MaximumValues later does not resize it.
            for( int i = 0; i < this.MaximumValues; i++ )
            {
                this.Resolutions.Add( "Hello" );
            }
        }
    }
}
