/*
 * Exercises the rule-driven text parser. Each test builds an array of DataParsingCriteria and
 * hands it, with an input string, to one DataParsing instance. It then checks the records returned
 * or the trigger raised. Criteria apply in array order, each acting on the records the previous
 * one left, and the static character checks need no instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ValriRen.Utilities.StringManipulation.Parsing;
using Xunit;

namespace ValriRen.Tests.Utilities
{
    public class DataParsingTests
    {
        [Fact]
        public void CriteriaRunInOrderAndDisabledOnesAreSkipped()
        {
            DataParsing parsing = new DataParsing();
            // Traced: ";" splits the input into "a<x1>b" and "<2x>", and the disabled "!" append
            // is skipped. Replacing x with y then gives "a<y1>b" and "<2y>". Extracting from "<"
            // through ">" keeps both delimiters, giving "<y1>" and "<2y>".
            DataParsingCriteria[] criteria =
            {
                new DataParsingCriteria { Enabled = true, ParseAction = DataParseActions.SplitAt, Value1 = ";" },
                new DataParsingCriteria { Enabled = false, ParseAction = DataParseActions.AppendToEnd, Value1 = "!" },
                new DataParsingCriteria { Enabled = true, ParseAction = DataParseActions.ReplaceWith, Value1 = "x", Value2 = "y" },
                new DataParsingCriteria { Enabled = true, ParseAction = DataParseActions.ExtractWithEndWith, Value1 = "<", Value2 = ">" }
            };

            List<string> records = parsing.Parse(criteria, "a<x1>b;<2x>").Cast<string>().ToList();

            Assert.Equal(new[] { "<y1>", "<2y>" }, records);
        }

        [Fact]
        public void IfContainsSendRaisesTheTriggerWithTheRecord()
        {
            DataParsing parsing = new DataParsing();
            List<string> sent = new List<string>();
            // Each call is recorded as the record plus Value2, so the assertion shows both which
            // record fired and where it was sent.
            parsing.OnActionTrigger += (action, record, value1, value2) => sent.Add(record + "->" + value2);
            DataParsingCriteria[] criteria =
            {
                new DataParsingCriteria { Enabled = true, ParseAction = DataParseActions.SplitAt, Value1 = "," },
                new DataParsingCriteria { Enabled = true, ParseAction = DataParseActions.IfContainsSend, Value1 = "alarm", Value2 = "COM1" }
            };

            // Of "ok", "alarm 3" and "fine", only "alarm 3" contains "alarm", so the trigger must
            // fire exactly once.
            parsing.Parse(criteria, "ok,alarm 3,fine");

            Assert.Equal(new[] { "alarm 3->COM1" }, sent);
        }

        [Fact]
        public void EveryActionTextMapsBackToItsAction()
        {
            DataParsing parsing = new DataParsing();
            foreach (DataParseActions action in Enum.GetValues(typeof(DataParseActions)))
            {
                // GetText and GetParseAction must be inverses for every value of the enum,
                // including any value added later.
                Assert.Equal(action, parsing.GetParseAction(parsing.GetText(action)));
            }
        }

        [Fact]
        public void StaticChecksTellGoodFromBadInput()
        {
            Assert.True(DataParsing.IsAlphaNumeric("abc123"));
            Assert.False(DataParsing.IsAlphaNumeric("abc 123"));
            Assert.False(DataParsing.HasRestrictedPathAndFilenameCharacters("clip_01.avi"));
            Assert.True(DataParsing.HasRestrictedPathAndFilenameCharacters("clip\0.avi"));
        }

        [Fact]
        public void ExtractWithALengthOfZeroEnds()
        {
            DataParsing parsing = new DataParsing();
            DataParsingCriteria[] criteria =
            {
                new DataParsingCriteria { Enabled = true, ParseAction = DataParseActions.ExtractWithEndWithLength, Value1 = "<", Value2 = "0" }
            };

            // Parse runs on a pool thread so that the test fails, rather than blocks, if a zero
            // length keeps Parse from returning within five seconds.
            Task<ArrayList> parse = Task.Run(() => parsing.Parse(criteria, "a<b"));

            Assert.True(parse.Wait(5000));
        }
    }
}
