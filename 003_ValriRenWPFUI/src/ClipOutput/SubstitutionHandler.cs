/*
 * Builds clip file names from a list of tag/text pairs by substituting bookmark values into
 * $-prefixed tags. The constructor fills _attribute with the selectable entries, including one
 * sample-rendered entry per date and time format. GetDefaultSelections supplies an initial
 * pattern. DoSubstitutions joins a selection list into one string and replaces each recognized tag
 * with values from a BookmarkDetails. Date and time tags pair a header ($SD, $ED, $ST, $ET) with a
 * format wrapped in dollar signs, and ExtractDateTimeFormat strips both back to a .NET format
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VideoClipBuilder.Common;

namespace ValriRen.WPF.UI.ClipOutput
{
    public class SubstitutionHandler
    {
        private const String TAG_CUSTOMTEXT = "$text";
        private const String TAG_SPACE = "$space";
        private const String TAG_CAMERANAME = "$cname";
        private const String TAG_CAMERANUMBER = "$cnumber";
        private const String TAG_SITENAME = "$site";
        private const String TAG_FILEID = "$fileid";
        private const String TAG_NOTES = "$notes";

        private const String TAG_STARTDATE = "$startdate_expand";
        private const String TAG_ENDDATE = "$enddate_expand";
        private const String TAG_STARTTIME = "$starttime_expand";
        private const String TAG_ENDTIME = "$endtime_expand";

        private const String TAG_STARTTIME_HEADER = "$ST";
        private const String TAG_ENDTIME_HEADER = "$ET";
        private const String TAG_STARTDATE_HEADER = "$SD";
        private const String TAG_ENDDATE_HEADER = "$ED";

        /// <summary>
        /// Each format is wrapped in $ on both sides. The closing $ keeps a tag such as $ST$HH$
        /// from matching inside $ST$HH-mm$ during replacement.
        /// </summary>
        private String[] TAG_TIME_FORMAT = {
                              "$HH$",
                              "$h tt$",
                              "$HH-mm$",
                              "$h-mm tt$",
                              "$HH-mm-ss$",
                              "$h-mm-ss tt$",
                              "$HH-mm-ss.FFF$",
                              "$h-mm-ss.FFF tt$" };

        private String[] TAG_DATE_FORMAT = {
                              "$MMM dd yyyy$",
                              "$MMMM dd yyyy$",
                              "$yyyy-MM-dd$",
                              "$ddd, MMM dd, yyyy$",
                              "$ddd, MMMM dd, yyyy$",
                              "$dddd, MMM dd, yyyy$",
                              "$dddd, MMMM dd, yyyy$"
                                          };

        /// <summary>
        /// Entries come in two shapes: fixed attributes are {label, tag}, while date and time
        /// entries are {_expand group tag, current time rendered in that format, full sub-tag}.
        /// </summary>
        private List<String[]> _attribute;

        public SubstitutionHandler()
        {
            _attribute = new List<string[]>();
            _attribute.Add(new String[] { "Camera Name", TAG_CAMERANAME });
            _attribute.Add(new String[] { "Camera Number", TAG_CAMERANUMBER });
            _attribute.Add(new String[] { "Site Name", TAG_SITENAME });
            _attribute.Add(new String[] { "File ID", TAG_FILEID });
            _attribute.Add(new String[] { "Start Date", TAG_STARTDATE });
            _attribute.Add(new String[] { "Start Time", TAG_STARTTIME });
            _attribute.Add(new String[] { "End Date", TAG_ENDDATE });
            _attribute.Add(new String[] { "End Time", TAG_ENDTIME });
            // Adds 7 start and 7 end date entries, minus any that AddDateTime skips, then 8 start
            // and 8 end time entries.
            for (int i = 0; i < TAG_DATE_FORMAT.Length; i++)
            {
                AddDateTime(TAG_STARTDATE, TAG_STARTDATE_HEADER + TAG_DATE_FORMAT[i]);
                AddDateTime(TAG_ENDDATE, TAG_ENDDATE_HEADER + TAG_DATE_FORMAT[i]);
            }
            for (int i = 0; i < TAG_TIME_FORMAT.Length; i++)
            {
                AddDateTime(TAG_STARTTIME, TAG_STARTTIME_HEADER + TAG_TIME_FORMAT[i]);
                AddDateTime(TAG_ENDTIME, TAG_ENDTIME_HEADER + TAG_TIME_FORMAT[i]);
            }
        }

        private void AddDateTime(String tag, String sub_tag)
        {
            bool show_item = true;
            // In month 5, sub-tags containing MMMM are not added; no other filtering happens here.
            if ((sub_tag.Contains("MMMM") == true) && (DateTime.Now.Month == 5))
                show_item = false;
            if (show_item == true)
                _attribute.Add(new String[] { tag, DateTime.Now.ToString(ExtractDateTimeFormat(sub_tag)), sub_tag });
        }

        /// <summary>
        /// Example: "$SD$MMM dd yyyy$" loses "$SD" to give "$MMM dd yyyy$", then loses every $ to
        /// give "MMM dd yyyy". Headers must be removed before the bare $, otherwise their letters
        /// would stay in the format string.
        /// </summary>
        private String ExtractDateTimeFormat(String sub_tag)
        {
            StringBuilder sb = new StringBuilder(sub_tag);
            sb.Replace(TAG_STARTTIME_HEADER, String.Empty);
            sb.Replace(TAG_ENDTIME_HEADER, String.Empty);
            sb.Replace(TAG_STARTDATE_HEADER, String.Empty);
            sb.Replace(TAG_ENDDATE_HEADER, String.Empty);
            sb.Replace("$", String.Empty);

            return sb.ToString();
        }

        /// <summary>
        /// For each item, item[0] is a tag and item[1] is the literal text used by $text items.
        /// Joined and substituted, this pattern yields "[CAM&lt;number&gt;] &lt;camera name&gt;
        /// &lt;start date as ddd, MMM dd, yyyy&gt;, &lt;start time as HH-mm-ss.FFF&gt;
        /// [&lt;bookmark ID&gt;]".
        /// </summary>
        public List<String[]> GetDefaultSelections()
        {
            List<String[]> results = new List<string[]>();
            results.Add(new String[] { TAG_CUSTOMTEXT, "[CAM" });
            results.Add(new String[] { TAG_CAMERANUMBER, String.Empty });
            results.Add(new String[] { TAG_CUSTOMTEXT, "]" });
            results.Add(new String[] { TAG_SPACE, String.Empty });
            results.Add(new String[] { TAG_CAMERANAME, String.Empty });
            results.Add(new String[] { TAG_SPACE, String.Empty });
            results.Add(new String[] { TAG_STARTDATE_HEADER + TAG_DATE_FORMAT[3], String.Empty });
            results.Add(new String[] { TAG_CUSTOMTEXT, ", " });
            results.Add(new String[] { TAG_STARTTIME_HEADER + TAG_TIME_FORMAT[6], String.Empty });
            results.Add(new String[] { TAG_SPACE, String.Empty });
            results.Add(new String[] { TAG_CUSTOMTEXT, "[" });
            results.Add(new String[] { TAG_FILEID, String.Empty });
            results.Add(new String[] { TAG_CUSTOMTEXT, "]" });
            return results;
        }

        /// <summary>
        /// Each item contributes its second element if that is non-empty, otherwise its first. So
        /// custom text items contribute their literal text and tag items contribute the tag itself,
        /// and every item needs at least two elements.
        /// </summary>
        public String DoSubstitutions(List<String[]> source, BookmarkDetails bookmark)
        {
            String source_text = String.Empty;
            foreach (String[] item in source)
            {
                source_text += String.IsNullOrEmpty(item[1]) ? item[0] : item[1];
            }
            return DoSubstitutions(source_text, bookmark);
        }

        public String DoSubstitutions(String source, BookmarkDetails bookmark)
        {
            // Replacements run in sequence over the whole buffer, so text inserted for one tag,
            // such as a camera name, is scanned again by the later replacements. The _expand tags
            // are not among the tags replaced.
            StringBuilder sb = new StringBuilder(source);
            sb.Replace(TAG_CAMERANAME, bookmark.CameraName);
            sb.Replace(TAG_SITENAME, bookmark.DisplaySiteName);
            sb.Replace(TAG_CAMERANUMBER, Convert.ToString(bookmark.CameraNumber));
            sb.Replace(TAG_FILEID, bookmark.ID);
            sb.Replace(TAG_SPACE, " ");
            sb.Replace(TAG_NOTES, bookmark.Notes);
            // Every format is tried with every header. With a start time of 14:05:09.120,
            // "$ST$HH-mm-ss.FFF$" becomes "14-05-09.12", because FFF drops trailing zeros.
            for (int i = 0; i < TAG_DATE_FORMAT.Length; i++)
            {
                SubstituteDateTime(sb, bookmark.StartDate, TAG_STARTDATE_HEADER + TAG_DATE_FORMAT[i]);
                SubstituteDateTime(sb, bookmark.EndDate, TAG_ENDDATE_HEADER + TAG_DATE_FORMAT[i]);
            }
            for (int i = 0; i < TAG_TIME_FORMAT.Length; i++)
            {
                SubstituteDateTime(sb, bookmark.StartDate, TAG_STARTTIME_HEADER + TAG_TIME_FORMAT[i]);
                SubstituteDateTime(sb, bookmark.EndDate, TAG_ENDTIME_HEADER + TAG_TIME_FORMAT[i]);
            }
            return sb.ToString();
        }

        private void SubstituteDateTime(StringBuilder sb, DateTime dt, String tag)
        {
            sb.Replace(tag, dt.ToString(ExtractDateTimeFormat(tag)));
        }

        /// <summary>
        /// Returns a new list, but the arrays inside are the same objects held in _attribute, so
        /// changing an element changes later results too.
        /// </summary>
        public List<String[]> GetAtrributes()
        {
            List<String[]> results = new List<string[]>();
            foreach(String[] item in _attribute)
                results.Add(item);
            return results;
        }
        /// <summary>
        /// This attribute and the space attribute use the {label, tag} shape and are kept out of
        /// _attribute.
        /// </summary>
        public String[] GetCustomTextAttribute()
        {
            return new String[] { "CustomText", TAG_CUSTOMTEXT };
        }
        public String GetCustomTextTag()
        {
            return TAG_CUSTOMTEXT;
        }
        public String[] GetSpaceAttribute()
        {
            return new String[] { "Space", TAG_SPACE };
        }
        public String GetSpaceTag()
        {
            return TAG_SPACE;
        }
    }
}
