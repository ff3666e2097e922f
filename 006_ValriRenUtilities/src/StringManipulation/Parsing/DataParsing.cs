/*
 * Applies an ordered list of criteria to a text, breaking it into a list of text records. It also
 * supplies the display texts and key-input checks that go with those criteria. Parse starts from a
 * single record holding the whole input and runs each enabled criterion over every current record,
 * so each criterion sees what the one before left. Split and extract actions add or drop records,
 * while the others rewrite records in place. Criterion values first pass through the [:N] lookup,
 * so a character code can stand for a character. Extract actions also fill the two balance fields,
 * which keep their values on the instance from one Parse call to the next.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;

namespace ValriRen.Utilities.StringManipulation.Parsing
{
	public class DataParsing
	{
		/// <summary>
		/// Holds the text found before the first extracted piece, and the text left after the last
		/// one. Each is set only while it is still empty, so the first non-empty value wins until
		/// the caller resets it through its property.
		/// </summary>
		private String _BalancePreceedingAnExtract = String.Empty;
		private String _BalanceProceedingAnExtract = String.Empty;

		/// <summary>
		/// Raised only by IfContainsSend, with the action, the matching record and both expanded
		/// values.
		/// </summary>
		public event OnActionTriggerDelegate OnActionTrigger;

		public String BalanceProceedingAnExtract
		{
			get { return _BalanceProceedingAnExtract; }
			set { _BalanceProceedingAnExtract = value; }
		}

		public String BalancePreceedingAnExtract
		{
			get { return _BalancePreceedingAnExtract; }
			set { _BalancePreceedingAnExtract = value; }
		}

		#region Public Helper Methods

		/// <summary>
		/// True when the text holds nothing outside A-Z, a-z and 0-9. An empty string has no such
		/// character and returns true, while spaces or accented letters return false.
		/// </summary>
		public static Boolean IsAlphaNumeric(String text)
		{
			Regex search = new Regex("[^a-zA-Z0-9]");

			return !(search.IsMatch(text));
		}

		/// <summary>
		/// Joins the platform's invalid path characters and invalid file name characters into one
		/// string, then stops at the first character of the text found in it. File name rules
		/// include the slash, so any text with a slash counts as restricted. Null or empty text
		/// returns false.
		/// </summary>
		public static bool HasRestrictedPathAndFilenameCharacters(String text)
		{
			Boolean has_restricted = false;

			if (String.IsNullOrEmpty(text) == false)
			{
				char[] chartable = Path.GetInvalidPathChars();
				String restricted_chars = String.Empty;

				for (int i = 0; i < chartable.Length; i++)
				{
					restricted_chars = restricted_chars + chartable[i].ToString();
				}

				chartable = Path.GetInvalidFileNameChars();
				for (int i = 0; i < chartable.Length; i++)
				{
					restricted_chars = restricted_chars + chartable[i].ToString();
				}

				for (int i = 0; i < text.Length; i++)
				{
					if (restricted_chars.Contains(text[i].ToString()))
					{
						has_restricted = true;
						break;
					}
				}
			}

			return has_restricted;
		}

		/// <summary>
		/// Returns true to reject the key, in the manner of a KeyPress Handled flag. Only letters,
		/// digits and control keys pass, and once the box holds max_length characters only control
		/// keys such as backspace pass. With max_length 8 and 8 characters present, 8 &gt; 7
		/// rejects 'a'. The sender must be a TextBox or the cast throws.
		/// </summary>
		public static bool RestrictUserPassTextboxCharacters(object sender, char keychar, int max_length)
		{
			bool handled = true;

			if (Char.IsLetterOrDigit(keychar) == true || Char.IsControl(keychar) == true)
			{
				handled = false;
			}
			else
			{
				handled = true;
			}

			TextBox tb = (TextBox)sender;
			if (tb.TextLength > max_length - 1)
			{
				if (!Char.IsControl(keychar))
					handled = true;
			}
			return handled;
		}

		/// <summary>
		/// Same rule as the text box version, but the current length is passed in instead of being
		/// read from a control.
		/// </summary>
		public static bool RestrictUserPassCharacters(int current_length, char keychar, int max_length)
		{
			bool handled = true;

			if (Char.IsLetterOrDigit(keychar) == true || Char.IsControl(keychar) == true)
			{
				handled = false;
			}
			else
			{
				handled = true;
			}

			if (current_length > max_length - 1)
			{
				if (!Char.IsControl(keychar))
					handled = true;
			}

			return handled;
		}

		#endregion

		/// <summary>
		/// Returns the records left after all criteria. A null or empty criteria array returns an
		/// empty list, not the input.
		/// </summary>
		public ArrayList Parse(DataParsingCriteria[] criteria, String string_to_parse)
		{
			ArrayList parse_records = new ArrayList();
			String[] parse_data;
			Int32 criteria_count = 0;
			DataParseActions actions;

			if (criteria != null)
				criteria_count = criteria.Length;

			if (criteria_count > 0)
			{
				// The whole input is the single starting record that the criteria below break up.
				parse_records.Add(string_to_parse);

				for (int ci = 0; ci < criteria_count; ci++)
				{
					actions = criteria[ci].ParseAction;

					if (criteria[ci].Enabled)
					{
						// Count is read on every pass, so records added or removed by the current
						// criterion change how far this loop runs. The actions below adjust ri to
						// keep it on the right record.
						for (int ri = 0; ri < parse_records.Count; ri++)
						{
							String value1 = String.Empty;
							String value2 = String.Empty;

							// Values are expanded for each record, so a value such as 'a[:65]b'
							// becomes 'aAb' before use.
							if (String.IsNullOrEmpty(criteria[ci].Value1) == false)
								value1 = ReplaceAllSpecialValues(criteria[ci].Value1);

							if (String.IsNullOrEmpty(criteria[ci].Value2) == false)
								value2 = ReplaceAllSpecialValues(criteria[ci].Value2);
							
							switch (actions)
							{
								case DataParseActions.SplitAt:
									parse_data = Action_SplitAt((string)parse_records[ri], value1);

									// When the separator does not occur, Action_SplitAt returns
									// one empty entry. The record is then dropped, and ri steps
									// back so the loop's increment lands on the record that moved
									// into its place. One non-empty entry, as when 'a,' is split
									// at ',', replaces the record with 'a'.
									if (parse_data.Length == 1)
									{
										if (parse_data[0] == String.Empty) { parse_records.RemoveAt(ri); ri = ri - 1; }
										else { parse_records[ri] = parse_data[0]; }
									}

									int k = 0;
									// Several pieces replace the record in order, and ri moves
									// past them so this criterion does not split them again. For
									// example, 'a,b,c' at index 0 becomes three records, and ri
									// ends at 2 before the loop's ++.
									if (parse_data.Length > 1)
									{
										parse_records.RemoveAt(ri);
										for (int item = 0; item < parse_data.Length; item++)
										{
											parse_records.Insert(ri + item, parse_data[item]);
										}
										k = parse_data.Length - 1;
									}
									ri = ri + k;
									break;
								
								case DataParseActions.ReplaceWith:
									parse_records[ri] = Action_ReplaceWith((string)parse_records[ri], value1, value2);
									break;
								
								// The record is left unchanged and only the event is raised. An
								// empty Value1 is contained in every record, so it fires for all
								// of them.
								case DataParseActions.IfContainsSend:
									if (((string)parse_records[ri]).Contains(value1))
									{
										if (OnActionTrigger != null)
											OnActionTrigger(criteria[ci].ParseAction, (string)parse_records[ri], value1, value2);
									}
									break;
								
								case DataParseActions.InsertAtBeginning:
									parse_records[ri] = value1 + parse_records[ri];
									break;
								
								case DataParseActions.AppendToEnd:
									parse_records[ri] = parse_records[ri] + value1;
									break;
								
								case DataParseActions.ExtractWithEndWith:
									// Only the extracted pieces, from index 3 on, replace the
									// record; the remainder at index 0 is not kept as a record.
									// The text before and after goes to the balance fields only
									// while those are empty. A record with no match is dropped,
									// and ri steps back so the same index is visited again.
									parse_data = Action_ExtractWithEndWith((string)parse_records[ri], value1, value2);
									parse_records.RemoveAt(ri);

									_BalancePreceedingAnExtract = String.IsNullOrEmpty(_BalancePreceedingAnExtract) ? parse_data[1] : _BalancePreceedingAnExtract;
									_BalanceProceedingAnExtract = String.IsNullOrEmpty(_BalanceProceedingAnExtract) ? parse_data[2] : _BalanceProceedingAnExtract;

									if (parse_data.Length > 3)
									{
										for (int item = 3; item < parse_data.Length; item++)
										{
											parse_records.Insert(ri + item - 3, parse_data[item]);
										}
									}
									else
									{
										ri = ri - 1;
									}
		
									break;
								
								case DataParseActions.ExtractWithEndWithLength:
									// Handles records the same way as the start-and-end
									// extraction, but the pieces are cut at a fixed length.
									parse_data = Action_ExtractWithEndWithLength((string)parse_records[ri], value1, value2);
									parse_records.RemoveAt(ri);

									_BalancePreceedingAnExtract = String.IsNullOrEmpty(_BalancePreceedingAnExtract) ? parse_data[1] : _BalancePreceedingAnExtract;
									_BalanceProceedingAnExtract = String.IsNullOrEmpty(_BalanceProceedingAnExtract) ? parse_data[2] : _BalanceProceedingAnExtract;

									if (parse_data.Length > 3)
									{
										for (int item = 3; item < parse_data.Length; item++)
										{
											parse_records.Insert(ri + item - 3, parse_data[item]);
										}
									}
									else
									{
										ri = ri - 1;
									}
		
									break;
								
								case DataParseActions.InsertAtPosition:
									parse_records[ri] = Action_InsertAtPosition((string)parse_records[ri], value1, value2);
									break;

								case DataParseActions.ExtraxtAtPositionEndWithLength:
									// Unlike the extract actions, a bad position or length keeps
									// the record but sets it to an empty string.
									parse_records[ri] = Action_ExtractAtPositionWithLength((string)parse_records[ri], value1, value2);
									break;

								default:
									break;
							}
						}
					}
				}
			}

			return parse_records;
		}


		#region Action Methods
		
		/// <summary>
		/// Returns the remainder, the preceding text and the trailing text, then each piece running
		/// from a start match through the next end match. For 'x&lt;a&gt;y&lt;b&gt;z' with '&lt;'
		/// and '&gt;', it cuts '&lt;a&gt;' and keeps 'x' as preceding text, then cuts '&lt;b&gt;',
		/// leaving 'z'. The result is z, x, z, &lt;a&gt;, &lt;b&gt;.
		/// </summary>
		private String[] Action_ExtractWithEndWith(String source_string, String start_with, String end_with)
		{
			String[] parsed_data;
			int start_at, end_at;
			Boolean keep_extracting = true;
			String extracted_preceeding = String.Empty;
			String extracted_proceeding = String.Empty;
			String src_string = source_string;
			ArrayList parse_records = new ArrayList();

			while(((source_string.Contains(start_with) && source_string.Contains(end_with)) & keep_extracting) == true)
			{
				start_at = source_string.IndexOf(start_with, 0);
				// Searching one character past the start lets the start and end markers be the
				// same text, such as '|' at both ends.
				end_at = source_string.IndexOf(end_with, start_at + 1);

				if (end_at > start_at)
				{
					parse_records.Add(source_string.Substring(start_at, end_at - start_at + end_with.Length));
					end_at = end_at + end_with.Length;

					// Only a match that begins after position 0 sets the preceding text. For
					// '<a>y<b>' it becomes 'y', the text before the second match.
					if (start_at > 0 && String.IsNullOrEmpty(extracted_preceeding))
						extracted_preceeding = source_string.Substring(0, start_at);

				}
				else
				{
					// When no end marker follows this start, the scan skips past the start marker
					// only and keeps going. So '>x<' consumes all its text and extracts nothing.
					end_at = start_at + start_with.Length;
				}

				source_string = source_string.Substring(end_at);
				
				if (String.IsNullOrEmpty(source_string))
					keep_extracting = false;

			}

			if (!String.IsNullOrEmpty(source_string))
				parse_records.Insert(0, source_string);
			else
				parse_records.Insert(0, String.Empty);

			parse_records.Insert(1, extracted_preceeding);

			// The trailing text is the remainder only when the scan consumed some text. With no
			// match it stays empty, while index 0 still holds the whole input.
			if (String.Compare(src_string, source_string) != 0)
			{
				extracted_proceeding = source_string;
			}

			parse_records.Insert(2, extracted_proceeding);

			parsed_data = new String[parse_records.Count];
			parse_records.CopyTo(parsed_data);

			return parsed_data;
		}
		
		/// <summary>
		/// Cuts Value2 characters starting at 1-based position Value1, so 'ABCDEF' with 2 and 3
		/// gives 'BCD'. An empty string results from a start below 1, a zero or negative length, a
		/// range past the end, or text that does not convert.
		/// </summary>
		private String Action_ExtractAtPositionWithLength(String source_string, String start_at_pos, String end_with_length)
		{
			String parsed_data = String.Empty;

			if (!String.IsNullOrEmpty(source_string))
			{
				try
				{
					Int32 pos_for_start = Convert.ToInt32(start_at_pos) - 1;
					Int32 pos_for_length = Convert.ToInt32(end_with_length);

					if (pos_for_start > -1 && ((pos_for_length + pos_for_start) <= source_string.Length) && pos_for_length > 0)
						parsed_data = source_string.Substring(pos_for_start, pos_for_length);
				}
				catch (Exception)
				{
				}
			}

			return parsed_data;
		}
		
		/// <summary>
		/// Works like the start-and-end extraction, but each piece is the start marker plus the
		/// characters after it, up to Value2 characters in total. For 'ab#123#45' with '#' and 3,
		/// it cuts '#12' and '#45', giving an empty remainder, 'ab', an empty trailing text, '#12'
		/// and '#45'.
		/// </summary>
		private String[] Action_ExtractWithEndWithLength(String source_string, String start_with, String end_with_length)
		{
			String[] parsed_data;
			int start_at;
			Boolean keep_extracting = true;
			String extracted_preceeding = String.Empty;
			String extracted_proceeding = String.Empty;
			String src_string = source_string;
			int length = 0;

			try
			{
				length = Convert.ToInt32(end_with_length);
			}
			catch (Exception)
			{
				// A non-numeric count becomes so large that no record is long enough, so nothing
				// is extracted.
				length = 1000000;
			}

			ArrayList parse_records = new ArrayList();

			while ((source_string.Contains(start_with)) & keep_extracting == true)
			{
				start_at = source_string.IndexOf(start_with, 0);

				// Stops when fewer than length characters remain from the match, or when length is
				// zero or negative. A short final piece stays in the remainder.
				if ((length > (source_string.Length) - start_at) == false && length > 0)
				{
					parse_records.Add(source_string.Substring(start_at, length));
					if (start_at > 0 && String.IsNullOrEmpty(extracted_preceeding))
						extracted_preceeding = source_string.Substring(0, start_at);
					source_string = source_string.Substring(start_at + length);
				}
				else
				{
					keep_extracting = false;
				}

				if (String.IsNullOrEmpty(source_string))
					keep_extracting = false;
			}

			if (!String.IsNullOrEmpty(source_string))
				parse_records.Insert(0, source_string);
			else
				parse_records.Insert(0, String.Empty);

			parse_records.Insert(1, extracted_preceeding);

			if (String.Compare(src_string, source_string) != 0)
			{
				extracted_proceeding = source_string;
			}

			parse_records.Insert(2, extracted_proceeding);

			parsed_data = new String[parse_records.Count];
			parse_records.CopyTo(parsed_data);

			return parsed_data;
		}

		private String[] Action_SplitAt(String source_string, String seperator)
		{
			String[] seperators = new String[1];
			seperators[0] = seperator;

			// RemoveEmptyEntries drops the empty strings that separators at the edges or side by
			// side would leave.
			String[] parsed_data = source_string.Split(seperators, StringSplitOptions.RemoveEmptyEntries);

			// A single entry equal to the source means the separator was absent. It is blanked so
			// Parse can tell that case apart and drop the record.
			if (parsed_data.Length == 1 && (String.Compare(parsed_data[0], source_string)) == 0)
			{
				parsed_data[0] = String.Empty;
			}

			return parsed_data;
		}

		private String Action_ReplaceWith(String source_string, String string_to_find, String replace_with)
		{
			// An empty search text is skipped, since String.Replace rejects it. An empty
			// replacement is passed as null, which makes Replace delete each match.
			if (!String.IsNullOrEmpty(source_string) && !String.IsNullOrEmpty(string_to_find))
			{
				if (String.IsNullOrEmpty(replace_with))
					replace_with = null;

				source_string = source_string.Replace(string_to_find, replace_with);
			}

			return source_string;
		}

		/// <summary>
		/// Inserts Value1 before 1-based position Value2, so 'ABC' with 'x' at 2 gives 'AxBC'. The
		/// position must fall inside the text, so position length plus one leaves the text
		/// unchanged. Conversion or range errors also leave it unchanged.
		/// </summary>
		private String Action_InsertAtPosition(String source_string, String insert_value, String position_value)
		{
			try
			{
				Int32 position = Convert.ToInt32(position_value) - 1;
				if (!String.IsNullOrEmpty(source_string))
				{
					if (position < source_string.Length)
					{
						source_string = source_string.Insert(position, insert_value);
					}
				}
			}
			catch (Exception)
			{
			}

			return source_string;
		}
		#endregion

		/// <summary>
		/// These texts fill the action list in the UI and are what GetParseAction matches against,
		/// so changing one changes how that text maps back to an action.
		/// </summary>
		public String GetText(DataParseActions parse_actions)
		{
			String parse_string = String.Empty;

			switch (parse_actions)
			{ 
				case DataParseActions.SplitAt:
					parse_string = "Split Data At Value1";
					break;

				case DataParseActions.ReplaceWith:
					parse_string = "Replace Value1 with Value2";
					break;

				case DataParseActions.IfContainsSend:
					parse_string = "If Data Contains Value1 Send to Port At Value2";
					break;

				case DataParseActions.InsertAtBeginning:
					parse_string = "Insert Value1 at the beginning";
					break;

				case DataParseActions.AppendToEnd:
					parse_string = "Append value1 at the end";
					break;

				case DataParseActions.ExtractWithEndWith:
					parse_string = "Extract data starting with Value1 ending with Value2";
					break;

				case DataParseActions.ExtractWithEndWithLength:
					parse_string = "Extract data starting at Value1 with a character count of Value2";
					break;

				case DataParseActions.InsertAtPosition:
					parse_string = "Insert Value1 at a position count of Value2";
					break;

				case DataParseActions.ExtraxtAtPositionEndWithLength:
					parse_string = "Extract data starting at a position of Value1 with a character count of Value2";
					break;

				default:
					parse_string = "Undefined";
					break;
			}

			return parse_string;
		}

		/// <summary>
		/// Matches by substring and keeps the last enum entry whose text contains the argument. It
		/// then casts that entry's position in GetValues, which is ordered by value, back to the
		/// enum. This gives the matching action only while the enum values run 0, 1, 2 with no
		/// gaps. No match gives Undefined.
		/// </summary>
		public DataParseActions GetParseAction(String parse_action_text)
		{
			DataParseActions action = DataParseActions.Undefined;
			Array actions = Enum.GetValues(typeof(DataParseActions));
			int content_index = -1;
			int[] action_enums = new int[actions.Length];
			int index;

			actions.CopyTo(action_enums, 0);

			for (index = 0; index < action_enums.Length; index++)
			{
				if (GetText((DataParseActions)action_enums[index]).Contains(parse_action_text))
				{
					content_index = index;
				}
			}

			if (content_index > -1)
				action = (DataParseActions)content_index;

			return action;
		}

		/// <summary>
		/// Returns one text per enum value, in value order, including the Undefined text.
		/// </summary>
		public String[] GetParseActionTextList()
		{
			Array actions = Enum.GetValues(typeof(DataParseActions));
			String[] parse_strings = new string[actions.Length];

			for (int item = 0; item < actions.Length; item++)
			{
				parse_strings[item] = GetText((DataParseActions)actions.GetValue(item));
			}

			return parse_strings;
		}

		#region Ascii lookup methods

		/// <summary>
		/// Replaces [:N] tokens one at a time until none is found. The loop also ends when a pass
		/// changes nothing, as with '[:x]', whose failed conversion would otherwise repeat forever.
		/// </summary>
		private String ReplaceAllSpecialValues(String source_string)
		{
			String ascii_value = GetSpecialAsciiValue(source_string);

			while (String.IsNullOrEmpty(ascii_value) == false)
			{
				String replaced_string = ReplaceSpecialAsciiValue(source_string, ascii_value);
				if (String.Compare(replaced_string, source_string) == 0)
					break;

				source_string = replaced_string;
				ascii_value = GetSpecialAsciiValue(source_string);
			}

			return source_string;
		}

		/// <summary>
		/// Returns the text between the first '[:' and the first ']' in the string, so 'a[:65]'
		/// gives '65'. A ']' before the '[:' gives an empty result, and then nothing later in the
		/// string is replaced.
		/// </summary>
		private String GetSpecialAsciiValue(String source_string)
		{
			String value = String.Empty;

			if (!String.IsNullOrEmpty(source_string))
			{
				const String delimiter1 = "[:";
				const String delimiter2 = "]";
				int start_index = source_string.IndexOf(delimiter1);
				int end_index = source_string.IndexOf(delimiter2);

				if (start_index > -1 && end_index > -1 && end_index > start_index)
				{
					start_index = start_index + delimiter1.Length;
				
					Int32 length = end_index - start_index;
					value = source_string.Substring(start_index, length);
				}
			}

			return value;
		}

		private String ReplaceSpecialAsciiValue(String source_string, String ascii_value)
		{
			try
			{
				const String delimiter1 = "[:";
				const String delimiter2 = "]";
				String replace_value = delimiter1 + ascii_value + delimiter2;
				// The number is a character code. Out-of-range or non-numeric values throw, the
				// exception is swallowed, and the text is left unchanged. String.Replace replaces
				// every copy of the same token at once.
				Int32 ascii_code = Convert.ToInt32(ascii_value);
				String ascii_string = Convert.ToChar(ascii_code).ToString();

				source_string = source_string.Replace(replace_value, ascii_string);
			}
			catch (Exception)
			{
			}

			return source_string;
		}
		#endregion
	}
}
