/*
 * Turns token sequences from the shared Session into formatted strings, one method per construct,
 * each handing its text back through an out parameter. Each method calls Expect for its fixed
 * leading and trailing tokens, checks Session.TokenKind to choose among alternatives or optional
 * parts, and calls NextToken only after a match. Fields are filled through ReadName or ReadValue.
 * Table strings are concatenated around those values: entry 13254 separates fields, and entry 9786
 * ends the text in all methods but GetStatusText2. Calls must follow token order, since every step
 * consumes input from the common session.
 */
namespace App.Archive
{
	public partial class ReportBuilder
	{
		#region BuildReport
		void BuildReport(out string result)
		{
			// mode starts empty so that, if SyntaxError returns instead of leaving the method, the
			// result is still built with an empty mode field.
			string mode = "";
			string name;
			string value;
			// value gets a default from the table before any tokens are read; it is overwritten
			// only when the optional clause near the end is present.
			value = StringTable.Get(25267);
			Expect(Constants.Value(11295));
			Expect(Constants.Value(11299));
			ReadName(out name);
			Expect(Constants.Value(11303));
			// Exactly one of four token kinds is accepted here. Each branch consumes the token
			// with NextToken before assigning its table text, so later checks see the following
			// token.
			if (Session.TokenKind == Constants.Value(11307))
			{
				NextToken();
				mode = StringTable.Get(27539);
			}
			else if (Session.TokenKind == Constants.Value(11311))
			{
				NextToken();
				mode = StringTable.Get(27586);
			}
			else if (Session.TokenKind == Constants.Value(11315))
			{
				NextToken();
				mode = StringTable.Get(27645);
			}
			else if (Session.TokenKind == Constants.Value(11319))
			{
				NextToken();
				mode = StringTable.Get(27694);
			}
			else
			{
				SyntaxError(Constants.Value(11323));
			}
			// Optional clause: when this token kind is absent, nothing is consumed and value keeps
			// its default from the table.
			if (Session.TokenKind == Constants.Value(11327))
			{
				NextToken();
				ReadValue(out value);
			}
			Expect(Constants.Value(11331));
			// The read name fills two slots of the output, and the same separator entry sits
			// between name, mode and value; string.Concat joins the slots in index order.
			string[] parts = new string[Constants.Value(11335)];
			parts[Constants.Value(11339)] = StringTable.Get(27755);
			parts[Constants.Value(11343)] = name;
			parts[Constants.Value(11347)] = StringTable.Get(27776);
			parts[Constants.Value(11351)] = name;
			parts[Constants.Value(11355)] = StringTable.Get(13254);
			parts[Constants.Value(11359)] = mode;
			parts[Constants.Value(11363)] = StringTable.Get(13254);
			parts[Constants.Value(11367)] = value;
			parts[Constants.Value(11371)] = StringTable.Get(9786);
			result = string.Concat(parts);
		}
		#endregion
		#region FormatLabel
		void FormatLabel(out string result)
		{
			// FormatTitle, FormatFooter, FormatCode, FormatError and FormatWarning share this
			// shape: two leading tokens, one value and a closing token. The value is then wrapped
			// between a method-specific prefix and the shared closing entry.
			Expect(Constants.Value(11375));
			Expect(Constants.Value(11379));
			string value;
			ReadValue(out value);
			Expect(Constants.Value(11383));
			result = StringTable.Get(27791) + value + StringTable.Get(9786);
		}
		#endregion
		#region FormatTitle
		void FormatTitle(out string result)
		{
			Expect(Constants.Value(11387));
			Expect(Constants.Value(11391));
			string value;
			ReadValue(out value);
			Expect(Constants.Value(11395));
			result = StringTable.Get(27810) + value + StringTable.Get(9786);
		}
		#endregion
		#region BuildStatus
		void BuildStatus(out string result)
		{
			string mode = "";
			Expect(Constants.Value(11399));
			Expect(Constants.Value(11403));
			// Only two alternatives are accepted; mode stays empty if SyntaxError returns.
			if (Session.TokenKind == Constants.Value(11407))
			{
				NextToken();
				mode = StringTable.Get(25659);
			}
			else if (Session.TokenKind == Constants.Value(11411))
			{
				NextToken();
				mode = StringTable.Get(25648);
			}
			else
			{
				SyntaxError(Constants.Value(11415));
			}
			Expect(Constants.Value(11419));
			result = StringTable.Get(27833) + mode + StringTable.Get(9786);
		}
		#endregion
		#region FormatFooter
		void FormatFooter(out string result)
		{
			Expect(Constants.Value(11423));
			Expect(Constants.Value(11427));
			string value;
			ReadValue(out value);
			Expect(Constants.Value(11431));
			result = StringTable.Get(27852) + value + StringTable.Get(9786);
		}
		#endregion
		#region GetStatusText2
		void GetStatusText2(out string result)
		{
			Expect(Constants.Value(11435));
			// The following token pair is optional and is only checked, never stored, so the
			// result is the same table text whether or not it was present.
			if (Session.TokenKind == Constants.Value(11439))
			{
				NextToken();
				Expect(Constants.Value(11443));
			}
			result = StringTable.Get(27865);
		}
		#endregion
		#region BuildDetailedReport
		void BuildDetailedReport(out string result)
		{
			string first;
			string second;
			string value;
			// value defaults to table entry 27878 and is replaced only if the optional token after
			// the second value appears.
			value = StringTable.Get(27878);
			Expect(Constants.Value(11447));
			Expect(Constants.Value(11451));
			ReadValue(out first);
			Expect(Constants.Value(11455));
			ReadValue(out second);
			if (Session.TokenKind == Constants.Value(11459))
			{
				NextToken();
				ReadValue(out value);
			}
			Expect(Constants.Value(11463));
			// Output order is first, second, value, each separated by the shared entry.
			string[] parts = new string[Constants.Value(11467)];
			parts[Constants.Value(11471)] = StringTable.Get(27887);
			parts[Constants.Value(11475)] = first;
			parts[Constants.Value(11479)] = StringTable.Get(13254);
			parts[Constants.Value(11483)] = second;
			parts[Constants.Value(11487)] = StringTable.Get(13254);
			parts[Constants.Value(11491)] = value;
			parts[Constants.Value(11495)] = StringTable.Get(9786);
			result = string.Concat(parts);
		}
		#endregion
		#region FormatCode
		void FormatCode(out string result)
		{
			Expect(Constants.Value(11499));
			Expect(Constants.Value(11503));
			string value;
			ReadValue(out value);
			Expect(Constants.Value(11507));
			result = StringTable.Get(27904) + value + StringTable.Get(9786);
		}
		#endregion
		#region FormatError
		void FormatError(out string result)
		{
			Expect(Constants.Value(11511));
			Expect(Constants.Value(11515));
			string value;
			ReadValue(out value);
			Expect(Constants.Value(11519));
			result = StringTable.Get(27927) + value + StringTable.Get(9786);
		}
		#endregion
		#region FormatWarning
		void FormatWarning(out string result)
		{
			Expect(Constants.Value(11523));
			Expect(Constants.Value(11527));
			string value;
			ReadValue(out value);
			Expect(Constants.Value(11531));
			result = StringTable.Get(27956) + value + StringTable.Get(9786);
		}
		#endregion
		#region BuildPairReport
		void BuildPairReport(out string result)
		{
			Expect(Constants.Value(11535));
			Expect(Constants.Value(11539));
			string first;
			string second;
			ReadValue(out first);
			Expect(Constants.Value(11543));
			ReadValue(out second);
			Expect(Constants.Value(11547));
			// The layout matches BuildPairSummary; only the leading table entry differs.
			string[] parts = new string[Constants.Value(11551)];
			parts[Constants.Value(11555)] = StringTable.Get(27965);
			parts[Constants.Value(11559)] = first;
			parts[Constants.Value(11563)] = StringTable.Get(13254);
			parts[Constants.Value(11567)] = second;
			parts[Constants.Value(11571)] = StringTable.Get(9786);
			result = string.Concat(parts);
		}
		#endregion
		#region BuildPairSummary
		void BuildPairSummary(out string result)
		{
			Expect(Constants.Value(11575));
			Expect(Constants.Value(11579));
			string first;
			ReadValue(out first);
			Expect(Constants.Value(11583));
			string second;
			ReadValue(out second);
			Expect(Constants.Value(11587));
			string[] parts = new string[Constants.Value(11591)];
			parts[Constants.Value(11595)] = StringTable.Get(27984);
			parts[Constants.Value(11599)] = first;
			parts[Constants.Value(11603)] = StringTable.Get(13254);
			parts[Constants.Value(11607)] = second;
			parts[Constants.Value(11611)] = StringTable.Get(9786);
			result = string.Concat(parts);
		}
		#endregion
		#region BuildFullReport
		void BuildFullReport(out string result)
		{
			// All three start empty; mode or option stays empty if the matching SyntaxError call
			// returns.
			string mode = "";
			string option = "";
			string value = "";
			Expect(Constants.Value(11615));
			Expect(Constants.Value(11619));
			if (Session.TokenKind == Constants.Value(11623))
			{
				NextToken();
				mode = StringTable.Get(28003);
			}
			else if (Session.TokenKind == Constants.Value(11627))
			{
				NextToken();
				mode = StringTable.Get(28036);
			}
			else
			{
				SyntaxError(Constants.Value(11631));
			}
			Expect(Constants.Value(11635));
			// This second choice is tested only after Expect has consumed the token that follows
			// mode.
			if (Session.TokenKind == Constants.Value(11639))
			{
				NextToken();
				option = StringTable.Get(28071);
			}
			else if (Session.TokenKind == Constants.Value(11643))
			{
				NextToken();
				option = StringTable.Get(28110);
			}
			else
			{
				SyntaxError(Constants.Value(11647));
			}
			Expect(Constants.Value(11651));
			ReadValue(out value);
			Expect(Constants.Value(11655));
			// Fields appear as mode, option and value, with the shared separator between them and
			// the closing entry last.
			string[] parts = new string[Constants.Value(11659)];
			parts[Constants.Value(11663)] = StringTable.Get(28139);
			parts[Constants.Value(11667)] = mode;
			parts[Constants.Value(11671)] = StringTable.Get(13254);
			parts[Constants.Value(11675)] = option;
			parts[Constants.Value(11679)] = StringTable.Get(13254);
			parts[Constants.Value(11683)] = value;
			parts[Constants.Value(11687)] = StringTable.Get(9786);
			result = string.Concat(parts);
		}
		#endregion
	}
}
