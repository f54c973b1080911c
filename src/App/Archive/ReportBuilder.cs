/*
 * Parses a token stream from a SegmentCursor by recursive descent, builds a text result from it
 * and reports errors through an OutputWriter. ParseTemplate is the entry point: it resets the name
 * and key lists, lets ParseBody and its helpers read tokens through NextToken and ExpectKind, and
 * then builds Result from a header, the collected names, the body text and a trailer. Current
 * holds the last consumed token and Session holds the lookahead. A static table, indexed by set
 * and token kind, picks branches and recovery stops. The state counter changes as each token is
 * read and is reset on each report, and it decides whether a report is written.
 */
namespace App.Archive
{
    public partial class ReportBuilder
    {
        public const int CodeZero = 0;
        public const int CodeOne = 1;
        public const int CodeTwo = 2;
        public const int CodeThree = 3;
        public const int CodeFour = 4;
        public const int CodeFive = 5;
        public const int CodeSix = 6;
        public const int CodeSeven = 7;
        public const int CodeEight = 8;
        public const int CodeLimit = 145;
        private const bool FlagOn = true;
        private const bool FlagOff = false;
        private const int RetryLimit = 2;
        /// <summary>
        /// Token supplier that NextToken pulls from through AdvanceHead; the constructor sets it,
        /// and it must be set before any parsing runs.
        /// </summary>
        public SegmentCursor Source;

        public OutputWriter Output;

        /// <summary>
        /// Current is the token most recently consumed. Session is the lookahead, which every kind
        /// check and CanFollow lookup reads.
        /// </summary>
        public SessionContext Current;
        public SessionContext Session;
        public string Result;
        private System.Collections.Generic.List<string> names;

        /// <summary>
        /// After the body is parsed, ParseBody reports each entry that has no matching key in
        /// seenKeys.
        /// </summary>
        private System.Collections.Generic.List<string> pendingItems;

        private System.Collections.Generic.List<string> seenKeys;

        /// <summary>
        /// Counter that gates reporting: the report methods write only when it has reached their
        /// threshold and then reset it, and NextToken adds to it as each accepted token is read.
        /// </summary>
        private int state = Constants.Value(12491);
        private static readonly bool[,] transitionTable;
        public ReportBuilder(App.Archive.SegmentCursor source)
        {
            this.Source = source;
            Output = new App.Archive.OutputWriter();
        }
        static ReportBuilder()
        {
            // Rows are set numbers and columns are token kinds, so CanFollow needs Session.kind to
            // fall inside the column range.
            bool[,] table = new bool[Constants.Value(12495), Constants.Value(12499)];
            Constants.Fill(table, 12503);
            transitionTable = table;
        }
        /// <summary>
        /// Wraps each collected name between the same two table strings, in insertion order. With
        /// no names it returns the empty string.
        /// </summary>
        private string BuildNameList()
        {
            string list = "";
            foreach (string name in names)
            {
                list = list + StringTable.Get(21764) + name + StringTable.Get(21779);
            }
            return list;
        }
        /// <summary>
        /// The name is uppercased before both the lookup and the add, so names that differ only in
        /// case are stored once.
        /// </summary>
        private void AddName(string name)
        {
            App.Archive.ReportBuilder.ExactMatchClosure match = new App.Archive.ReportBuilder.ExactMatchClosure();
            match.expected = name.ToUpper();
            if (!names.Exists(match.Matches))
            {
                names.Add(match.expected);
            }
        }
        /// <summary>
        /// Drops characters from both ends of the literal, with the counts taken from constants. It
        /// then has the C# code provider render the remaining text as an escaped C# string literal.
        /// </summary>
        private string QuoteLiteral(string literal)
        {
            string inner = literal.Substring(Constants.Value(9887), literal.Length - Constants.Value(9891));
            System.IO.StringWriter writer = new System.IO.StringWriter();
            new Microsoft.CSharp.CSharpCodeProvider().GenerateCodeFromExpression(new System.CodeDom.CodePrimitiveExpression(inner), writer, null);
            return writer.GetStringBuilder().ToString();
        }
        /// <summary>
        /// Reports an error code at the lookahead's position, but only when the counter has reached
        /// the threshold. The counter is reset either way, which holds back further reports until
        /// enough tokens have been read again.
        /// </summary>
        private void EmitAndAdvance(int code)
        {
            if (state >= Constants.Value(9895))
            {
                Output.WriteCode(Session.line, Session.column, code);
            }
            state = Constants.Value(9899);
        }
        /// <summary>
        /// Uses the position of the last consumed token, not the lookahead, because callers report
        /// problems with text they have already accepted.
        /// </summary>
        public void EmitText(string message)
        {
            if (state >= Constants.Value(9903))
            {
                Output.WriteText(Current.line, Current.column, message);
            }
            state = Constants.Value(9907);
        }
        #region private implementation
        /// <summary>
        /// Tokens whose kind is above the limit are skipped. Session is restored before the loop
        /// repeats, so Current keeps pointing at the last token that was accepted and not at the
        /// skipped one.
        /// </summary>
        private void NextToken()
        {
            while (true)
            {
                Current = Session;
                Session = Source.AdvanceHead();
                if (Session.kind <= Constants.Value(9911))
                {
                    state = state + Constants.Value(9915);
                    return;
                }
                Session = Current;
            }
        }
        /// <summary>
        /// On a mismatch, no token is consumed, so the caller continues with the same lookahead
        /// after the report.
        /// </summary>
        private void ExpectKind(int kind)
        {
            if (Session.kind == kind)
            {
                NextToken();
                return;
            }
            EmitAndAdvance(kind);
        }
        private bool CanFollow(int set)
        {
            return transitionTable[set, Session.kind];
        }
        /// <summary>
        /// After a mismatch it discards tokens until the lookahead is in followSet. If the table
        /// never marks the incoming kinds for that set, the loop keeps reading.
        /// </summary>
        private void SkipUntil(int kind, int followSet)
        {
            if (Session.kind == kind)
            {
                NextToken();
                return;
            }
            EmitAndAdvance(kind);
            while (!CanFollow(followSet))
            {
                NextToken();
            }
        }
        /// <summary>
        /// A match consumes the token. A lookahead that is already in followSet returns without a
        /// report. Otherwise the method reports and skips until the kind is in resumeSet, followSet
        /// or a fixed third set, and it tells the caller whether it stopped on a resumeSet member.
        /// </summary>
        private bool ScanUntilAny(int kind, int resumeSet, int followSet)
        {
            int current = Session.kind;
            if (current == kind)
            {
                NextToken();
                return Constants.Value(9919) != 0;
            }
            if (CanFollow(followSet))
            {
                return Constants.Value(9923) != 0;
            }
            EmitAndAdvance(kind);
            while (!transitionTable[resumeSet, current]
                && !transitionTable[followSet, current]
                && !transitionTable[Constants.Value(9927), current])
            {
                NextToken();
                current = Session.kind;
            }
            return CanFollow(resumeSet);
        }
        /// <summary>
        /// The lists are recreated before ParseBody because the body parse fills and reads them.
        /// BuildNameList runs only after the body, so names found anywhere in the body reach the
        /// header.
        /// </summary>
        private void ParseTemplate()
        {
            Result = StringTable.Get(21790);
            string body = "";
            names = new System.Collections.Generic.List<string>();
            pendingItems = new System.Collections.Generic.List<string>();
            seenKeys = new System.Collections.Generic.List<string>();
            ParseBody(out body);
            Result = Result + BuildNameList();
            Result = Result + body;
            Result = Result + StringTable.Get(23612);
            // The final kind is checked after Result is built, so a mismatch here reports an error
            // without changing the text.
            ExpectKind(Constants.Value(9931));
        }
        private void ParseBody(out string text)
        {
            text = "";
            string value = "";
            string key = "";
            // Each pass may parse a value or a keyed name, chosen by nested sets, and then always
            // expects a separator. A pass whose lookahead fits neither inner set still consumes or
            // reports that separator.
            while (CanFollow(Constants.Value(9947)))
            {
                if (CanFollow(Constants.Value(9935)))
                {
                    if (CanFollow(Constants.Value(9939)))
                    {
                        ParseValue(out value);
                        text = text + value;
                    }
                    else
                    {
                        ParseKeyedName(out key);
                        text = text + key;
                    }
                }
                ExpectKind(Constants.Value(9943));
            }
            // The items are checked only after the whole body has run, so a key that appears later
            // than its reference still counts as present.
            foreach (string item in pendingItems)
            {
                App.Archive.ReportBuilder.EqualsMatchClosure match = new App.Archive.ReportBuilder.EqualsMatchClosure();
                match.expected = item;
                if (!seenKeys.Exists(match.Matches))
                {
                    EmitText(StringTable.Get(24620) + match.expected + StringTable.Get(24641));
                }
            }
        }
        private void ParseValue(out string text)
        {
            text = "";
            int kind = Session.kind;
            // This kind is tested before the offset switch, so that token always goes to
            // ParseAssignment.
            if (kind == Constants.Value(9951))
            {
                ParseAssignment(out text);
            }
            else
            {
                // Branches use the kind relative to a base constant; for example, a lookahead of
                // base plus 4 runs RegisterName, and base plus 119 runs ReadSymbol.
                switch (kind - Constants.Value(9955))
                {
                    case 0: { ReadCall(out text); } break;
                    case 3: { ReadSimpleCall(out text); } break;
                    case 4: { RegisterName(out text); } break;
                    case 5: { BuildQuery(out text); } break;
                    case 7:
                    case 9:
                    case 10:
                    case 17:
                    case 18:
                    case 19:
                    case 20:
                    case 22:
                    case 23:
                    case 28:
                    case 31:
                    case 32:
                    case 36:
                    case 39:
                    case 40:
                    case 41:
                    case 44:
                    case 45:
                    case 46:
                    case 47:
                    case 48:
                    case 49:
                    case 50:
                    case 51:
                    case 52:
                    case 53:
                    case 54:
                    case 55:
                    case 56:
                    case 57:
                    case 58:
                    case 59:
                    case 62:
                    case 63:
                    case 65:
                    case 66:
                    case 67:
                    case 68:
                    case 69:
                    case 70:
                    case 71:
                    case 72:
                    case 77:
                    case 78:
                    case 79:
                    case 92:
                    case 93:
                    case 94:
                    case 95:
                    case 96:
                    case 97:
                    case 98:
                    case 99:
                    case 102:
                    case 104:
                    case 105:
                    case 106:
                    case 111:
                    case 112:
                    case 113:
                    case 114:
                    case 115:
                    case 116:
                    case 118:
                    case 119: { ReadSymbol(out text); } break;
                    // Any other kind is reported with a fixed code. The text stays empty apart
                    // from the suffix appended below.
                    default: EmitAndAdvance(Constants.Value(9959)); break;
                }
            }
            // The suffix is appended on every path, including after an error.
            text = text + StringTable.Get(24787);
        }
        private void ParseKeyedName(out string name)
        {
            App.Archive.ReportBuilder.ValueMatchClosure match = new App.Archive.ReportBuilder.ValueMatchClosure();
            ExpectKind(Constants.Value(9963));
            string trimChars = StringTable.Get(24792);
            // This reads Current, meaning the token ExpectKind just consumed; on a mismatch it is
            // the earlier token. Trimming and uppercasing make keys compare case-insensitively.
            match.expected = Current.text.Trim(trimChars.ToCharArray()).ToUpper();
            name = match.expected + StringTable.Get(24795);
            // A duplicate is reported with the trimmed text in its original case and is not added
            // again, but its name is still returned to the body.
            if (seenKeys.Exists(match.Matches))
            {
                EmitText(StringTable.Get(24620) + Current.text.Trim(trimChars.ToCharArray()) + StringTable.Get(24800));
                return;
            }
            seenKeys.Add(match.expected);
        }
        /// <summary>
        /// Parses values while the lookahead is in the outer set, and each pass ends by expecting a
        /// separator, in the same way as ParseBody.
        /// </summary>
        private void ParseList(out string text)
        {
            text = "";
            while (CanFollow(Constants.Value(9975)))
            {
                if (CanFollow(Constants.Value(9967)))
                {
                    string value;
                    ParseValue(out value);
                    text = text + value;
                }
                ExpectKind(Constants.Value(9971));
            }
        }
        private void ParseAssignment(out string result)
        {
            string name = "";
            string list = "";
            result = "";
            ReadIdentifier(out name);
            ExpectKind(Constants.Value(9979));
            ReadList(out list);
            // Builds the output as the identifier, then a separator string, then the list text,
            // then a closing string.
            result = name + StringTable.Get(24847) + list + StringTable.Get(24850);
        }
        #endregion
    }
}
