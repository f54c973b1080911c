/*
 * Parses a token stream into one nested string by recursive descent, with one method per
 * precedence level. ReadStatement reads ReadUnit operands, ReadUnit reads ReadFactor, then
 * ReadTerm, ReadGroup and ReadLeadingSegment, which reads BuildChoice, so deeper levels bind
 * tighter. Every reader shares Session, testing Session.Token and calling NextToken to consume it,
 * so each expects the current token to be already loaded when called. Compose resets Session,
 * loads the first token and runs the template parse, and the closure classes hold a string for
 * Matches to compare against.
 */
namespace App.Archive
{
    public partial class ReportBuilder
    {
        /// <summary>
        /// Consumes a run of prefix tokens, then one BuildChoice operand, and wraps that operand
        /// when the flag left by the prefixes is set.
        /// </summary>
        private void ReadLeadingSegment(out string result)
        {
            string tmp = "";
            // The flag starts from a constant and is then recomputed for each prefix token that
            // passes the inner test.
            bool confirm = Constants.Get(12115) != 0;
            // The loop runs while the token equals either of two constants; tokens in the run that
            // fail the inner test are skipped and leave the flag unchanged.
            while (Session.Token == Constants.Get(12127) || Session.Token == Constants.Get(12131))
            {
                if (Session.Token == Constants.Get(12119))
                {
                    NextToken();
                    // The new flag is whether the old flag, taken as 1 or 0, equals a constant, so
                    // it depends only on its previous value; a run of n matching tokens applies
                    // that same mapping n times.
                    confirm = (confirm ? 1 : 0) == Constants.Get(12123);
                }
                else
                {
                    NextToken();
                }
            }
            // The operand is read only after the prefix run, so BuildChoice starts at the first
            // token that fails the loop test.
            BuildChoice(out tmp);
            if (confirm)
            {
                // The wrap ends with the same closing string that every binary level below also
                // uses.
                result = StringTable.Get(29131) + tmp + StringTable.Get(9786);
                return;
            }
            result = tmp;
        }
        /// <summary>
        /// Left-associative binary level whose operands are ReadLeadingSegment results.
        /// </summary>
        private void ReadGroup(out string result)
        {
            string tmp = "";
            string parameters = "";
            // The left operand goes straight into result; if no operator token follows, it is
            // returned unchanged.
            ReadLeadingSegment(out result);
            // The loop tests three constants while the branches compare against other constants,
            // and any token that passes the loop but matches neither branch test takes the last
            // branch.
            while (Session.Token == Constants.Get(12215) || Session.Token == Constants.Get(12219) || Session.Token == Constants.Get(12223))
            {
                // Saving the accumulated result first lets each pass nest the earlier output: for
                // x, y, z joined by two operators here, the first pass wraps x and y, and the
                // second wraps that whole string with z.
                tmp = result;
                if (Session.Token == Constants.Get(12135))
                {
                    // The operator is consumed before the right operand is read; otherwise
                    // ReadLeadingSegment would start on the operator token.
                    NextToken();
                    ReadLeadingSegment(out parameters);
                    // string.Concat joins slots in index order, so output order follows the index
                    // constants; the slots hold an opening string that differs per operator, the
                    // left text, a separator shared by all levels, the right text and the shared
                    // closing string.
                    string[] parts = new string[Constants.Get(12139)];
                    parts[Constants.Get(12143)] = StringTable.Get(29140);
                    parts[Constants.Get(12147)] = tmp;
                    parts[Constants.Get(12151)] = StringTable.Get(13254);
                    parts[Constants.Get(12155)] = parameters;
                    parts[Constants.Get(12159)] = StringTable.Get(9786);
                    result = string.Concat(parts);
                }
                else if (Session.Token == Constants.Get(12163))
                {
                    NextToken();
                    ReadLeadingSegment(out parameters);
                    string[] parts = new string[Constants.Get(12167)];
                    parts[Constants.Get(12171)] = StringTable.Get(29159);
                    parts[Constants.Get(12175)] = tmp;
                    parts[Constants.Get(12179)] = StringTable.Get(13254);
                    parts[Constants.Get(12183)] = parameters;
                    parts[Constants.Get(12187)] = StringTable.Get(9786);
                    result = string.Concat(parts);
                }
                else
                {
                    NextToken();
                    ReadLeadingSegment(out parameters);
                    string[] parts = new string[Constants.Get(12191)];
                    parts[Constants.Get(12195)] = StringTable.Get(29174);
                    parts[Constants.Get(12199)] = tmp;
                    parts[Constants.Get(12203)] = StringTable.Get(13254);
                    parts[Constants.Get(12207)] = parameters;
                    parts[Constants.Get(12211)] = StringTable.Get(9786);
                    result = string.Concat(parts);
                }
            }
        }
        /// <summary>
        /// Same accumulate-and-wrap loop one level up: operands are whole ReadGroup results, so a
        /// group-level chain is finished before this level's operator is tested.
        /// </summary>
        private void ReadTerm(out string result)
        {
            string tmp = "";
            string parameters = "";
            ReadGroup(out result);
            // Any token passing this two-way test that fails the first branch test is handled by
            // the else branch.
            while (Session.Token == Constants.Get(12279) || Session.Token == Constants.Get(12283))
            {
                tmp = result;
                if (Session.Token == Constants.Get(12227))
                {
                    NextToken();
                    ReadGroup(out parameters);
                    string[] parts = new string[Constants.Get(12231)];
                    parts[Constants.Get(12235)] = StringTable.Get(29199);
                    parts[Constants.Get(12239)] = tmp;
                    parts[Constants.Get(12243)] = StringTable.Get(13254);
                    parts[Constants.Get(12247)] = parameters;
                    parts[Constants.Get(12251)] = StringTable.Get(9786);
                    result = string.Concat(parts);
                }
                else
                {
                    NextToken();
                    ReadGroup(out parameters);
                    string[] parts = new string[Constants.Get(12255)];
                    parts[Constants.Get(12259)] = StringTable.Get(29208);
                    parts[Constants.Get(12263)] = tmp;
                    parts[Constants.Get(12267)] = StringTable.Get(13254);
                    parts[Constants.Get(12271)] = parameters;
                    parts[Constants.Get(12275)] = StringTable.Get(9786);
                    result = string.Concat(parts);
                }
            }
        }
        /// <summary>
        /// Operators here are recognised through InSet with a set constant instead of direct
        /// comparisons; three branch tests pick the opening string, and any other accepted token
        /// falls to the last branch.
        /// </summary>
        private void ReadFactor(out string result)
        {
            string tmp = "";
            string parameters = "";
            ReadTerm(out result);
            while (InSet(Constants.Get(12395)))
            {
                tmp = result;
                if (Session.Token == Constants.Get(12287))
                {
                    NextToken();
                    ReadTerm(out parameters);
                    string[] parts = new string[Constants.Get(12291)];
                    parts[Constants.Get(12295)] = StringTable.Get(29229);
                    parts[Constants.Get(12299)] = tmp;
                    parts[Constants.Get(12303)] = StringTable.Get(13254);
                    parts[Constants.Get(12307)] = parameters;
                    parts[Constants.Get(12311)] = StringTable.Get(9786);
                    result = string.Concat(parts);
                }
                else if (Session.Token == Constants.Get(12315))
                {
                    NextToken();
                    ReadTerm(out parameters);
                    string[] parts = new string[Constants.Get(12319)];
                    parts[Constants.Get(12323)] = StringTable.Get(29244);
                    parts[Constants.Get(12327)] = tmp;
                    parts[Constants.Get(12331)] = StringTable.Get(13254);
                    parts[Constants.Get(12335)] = parameters;
                    parts[Constants.Get(12339)] = StringTable.Get(9786);
                    result = string.Concat(parts);
                }
                else if (Session.Token == Constants.Get(12343))
                {
                    NextToken();
                    ReadTerm(out parameters);
                    string[] parts = new string[Constants.Get(12347)];
                    parts[Constants.Get(12351)] = StringTable.Get(29259);
                    parts[Constants.Get(12355)] = tmp;
                    parts[Constants.Get(12359)] = StringTable.Get(13254);
                    parts[Constants.Get(12363)] = parameters;
                    parts[Constants.Get(12367)] = StringTable.Get(9786);
                    result = string.Concat(parts);
                }
                else
                {
                    NextToken();
                    ReadTerm(out parameters);
                    string[] parts = new string[Constants.Get(12371)];
                    parts[Constants.Get(12375)] = StringTable.Get(29288);
                    parts[Constants.Get(12379)] = tmp;
                    parts[Constants.Get(12383)] = StringTable.Get(13254);
                    parts[Constants.Get(12387)] = parameters;
                    parts[Constants.Get(12391)] = StringTable.Get(9786);
                    result = string.Concat(parts);
                }
            }
        }
        /// <summary>
        /// Two-way level over ReadFactor operands, wrapping with the same separator and closing
        /// strings as the levels below.
        /// </summary>
        private void ReadUnit(out string result)
        {
            string tmp = "";
            string parameters = "";
            ReadFactor(out result);
            while (Session.Token == Constants.Get(12451) || Session.Token == Constants.Get(12455))
            {
                tmp = result;
                if (Session.Token == Constants.Get(12399))
                {
                    NextToken();
                    ReadFactor(out parameters);
                    string[] parts = new string[Constants.Get(12403)];
                    parts[Constants.Get(12407)] = StringTable.Get(29317);
                    parts[Constants.Get(12411)] = tmp;
                    parts[Constants.Get(12415)] = StringTable.Get(13254);
                    parts[Constants.Get(12419)] = parameters;
                    parts[Constants.Get(12423)] = StringTable.Get(9786);
                    result = string.Concat(parts);
                }
                else
                {
                    NextToken();
                    ReadFactor(out parameters);
                    string[] parts = new string[Constants.Get(12427)];
                    parts[Constants.Get(12431)] = StringTable.Get(29334);
                    parts[Constants.Get(12435)] = tmp;
                    parts[Constants.Get(12439)] = StringTable.Get(13254);
                    parts[Constants.Get(12443)] = parameters;
                    parts[Constants.Get(12447)] = StringTable.Get(9786);
                    result = string.Concat(parts);
                }
            }
        }
        /// <summary>
        /// Outermost level shown: one operator token and no branching, so every pass uses the same
        /// opening string, and a chain of n operators gives n nested wraps.
        /// </summary>
        private void ReadStatement(out string result)
        {
            string tmp = "";
            string parameters = "";
            ReadUnit(out result);
            while (Session.Token == Constants.Get(12483))
            {
                tmp = result;
                NextToken();
                ReadUnit(out parameters);
                string[] parts = new string[Constants.Get(12459)];
                parts[Constants.Get(12463)] = StringTable.Get(29357);
                parts[Constants.Get(12467)] = tmp;
                parts[Constants.Get(12471)] = StringTable.Get(13254);
                parts[Constants.Get(12475)] = parameters;
                parts[Constants.Get(12479)] = StringTable.Get(9786);
                result = string.Concat(parts);
            }
        }
        public void Compose()
        {
            // A fresh SessionContext drops the token and text left by any earlier Compose, so
            // repeated calls do not share parse state.
            Session = new SessionContext();
            Session.Text = "";
            // Loads the first token before ParseTemplate, because the readers test Session.Token
            // before they advance.
            NextToken();
            ParseTemplate();
            // After the template, the parse must stop on this expected token.
            Expect(Constants.Get(12487));
        }
        /// <summary>
        /// Holds the comparison string in a field that Matches reads on each call; == on strings
        /// compares values ordinally and treats two nulls as equal.
        /// </summary>
        private sealed class ExactMatchClosure
        {
            public string expected;
            internal bool Matches(string value)
            {
                return value == expected;
            }
        }
        /// <summary>
        /// Calls Equals on the tested value, so a null value throws NullReferenceException where
        /// the == closures return a result; a null expected gives false.
        /// </summary>
        private sealed class EqualsMatchClosure
        {
            public string expected;
            internal bool Matches(string value)
            {
                return value.Equals(expected);
            }
        }
        /// <summary>
        /// Same ordinal == comparison as ExactMatchClosure, with its own field.
        /// </summary>
        private sealed class ValueMatchClosure
        {
            public string expected;
            internal bool Matches(string value)
            {
                return value == expected;
            }
        }
        private sealed class AlternateValueMatchClosure
        {
            public string expected;
            internal bool Matches(string value)
            {
                return value == expected;
            }
        }
    }
}
