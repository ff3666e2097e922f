using System;

namespace ValriRen.Utilities.StringManipulation.Parsing
{
    /// <summary>
    /// The actions a parsing criterion can take. The values run from 0 in this order:
    /// DataParsing.GetParseAction turns an index into Enum.GetValues back into the action.
    /// </summary>
    public enum DataParseActions
    {
        Undefined,
        SplitAt,
        ReplaceWith,
        IfContainsSend,
        InsertAtBeginning,
        AppendToEnd,
        ExtractWithEndWith,
        ExtractWithEndWithLength,
        InsertAtPosition,
        ExtraxtAtPositionEndWithLength
    }

    /// <summary>
    /// Raised by an IfContainsSend criterion with the record that contains its Value1.
    /// </summary>
    public delegate void OnActionTriggerDelegate(DataParseActions action, string record, string value1, string value2);

    /// <summary>
    /// One row of the parsing list: the action, its two values and whether it runs.
    /// </summary>
    public class DataParsingCriteria
    {
        public bool Enabled { get; set; }

        public DataParseActions ParseAction { get; set; }

        public string Value1 { get; set; }

        public string Value2 { get; set; }
    }
}
