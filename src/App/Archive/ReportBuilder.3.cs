/*
 * Reads short statement forms from the session's token stream and turns each one into a text
 * fragment. Each method follows the same pattern. It consumes leading tokens with Expect, reads
 * values through ParseValue and checks Session.CurrentToken for optional parts. It then consumes a
 * closing token and joins fixed StringTable pieces with the captured values. All methods share the
 * read position behind Session.CurrentToken, so the order of the checks must match the order of
 * the tokens. ReportError is never followed by a return, so each method still reaches its closing
 * Expect and assigns result on every path.
 */
using System.Linq;
using System.Text;
namespace App.Archive
{
    public partial class ReportBuilder
    {
        /// <summary>
        /// Reads up to three values. The second is read only when the token after the first value
        /// matches, and the third only when another match follows the second, so a third value
        /// cannot appear without a second. A value that is not read keeps the StringTable 25267
        /// default. For example, input with one value gives first plus two copies of that default.
        /// </summary>
        private void BuildFullRecord(out string result)
        {
            string first = "";
            string second = StringTable.GetString(25267);
            string third = StringTable.GetString(25267);
            Expect(Constants.GetInt(10207));
            Expect(Constants.GetInt(10211));
            ParseValue(out first);
            if (Session.CurrentToken == Constants.GetInt(10215))
            {
                Advance();
                ParseValue(out second);
                if (Session.CurrentToken == Constants.GetInt(10219))
                {
                    Advance();
                    ParseValue(out third);
                }
            }
            Expect(Constants.GetInt(10223));
            // The seven slots written here hold four fixed StringTable pieces and the three
            // values. Their positions come from Constants, so the order of concatenation is set by
            // those indexes, not by the order of these assignments.
            string[] parts = new string[Constants.GetInt(10227)];
            parts[Constants.GetInt(10231)] = StringTable.GetString(25276);
            parts[Constants.GetInt(10235)] = first;
            parts[Constants.GetInt(10239)] = StringTable.GetString(13254);
            parts[Constants.GetInt(10243)] = second;
            parts[Constants.GetInt(10247)] = StringTable.GetString(13254);
            parts[Constants.GetInt(10251)] = third;
            parts[Constants.GetInt(10255)] = StringTable.GetString(9786);
            result = string.Concat(parts);
        }
        /// <summary>
        /// Consumes one required token and an optional pair of tokens. It returns the same fixed
        /// string whether or not the pair was present, so the pair leaves no trace in the output.
        /// </summary>
        private void ReadOptionalTag(out string result)
        {
            Expect(Constants.GetInt(10259));
            if (Session.CurrentToken == Constants.GetInt(10263))
            {
                Advance();
                Expect(Constants.GetInt(10267));
            }
            result = StringTable.GetString(25295);
        }
        /// <summary>
        /// After two leading tokens, chooses one of six keyword strings by how far the current
        /// token is from the base value of Constants 10279. An offset of 0 selects the first case,
        /// and an offset of 5 selects the last.
        /// </summary>
        private void ResolveKeyword(out string result)
        {
            string keyword = "";
            Expect(Constants.GetInt(10271));
            Expect(Constants.GetInt(10275));
            int token = Session.CurrentToken;
            switch (token - Constants.GetInt(10279))
            {
            case 0:
                Advance();
                keyword = StringTable.GetString(25318);
                break;
            case 1:
                Advance();
                keyword = StringTable.GetString(25351);
                break;
            case 2:
                Advance();
                keyword = StringTable.GetString(25386);
                break;
            case 3:
                Advance();
                keyword = StringTable.GetString(25439);
                break;
            case 4:
                Advance();
                keyword = StringTable.GetString(25492);
                break;
            case 5:
                Advance();
                keyword = StringTable.GetString(25571);
                break;
            // Any other token is reported but not consumed by Advance, and keyword stays empty.
            // The result is then the prefix followed directly by the closing piece.
            default:
                ReportError(Constants.GetInt(10283));
                break;
            }
            Expect(Constants.GetInt(10287));
            result = StringTable.GetString(25606) + keyword + StringTable.GetString(9786);
        }
        /// <summary>
        /// Reads exactly one value between two leading tokens and a closing token, and wraps it in
        /// a fixed prefix and the shared closing piece.
        /// </summary>
        private void ReadWrappedValue(out string result)
        {
            Expect(Constants.GetInt(10291));
            Expect(Constants.GetInt(10295));
            string value;
            ParseValue(out value);
            Expect(Constants.GetInt(10299));
            result = StringTable.GetString(25631) + value + StringTable.GetString(9786);
        }
        /// <summary>
        /// option starts as StringTable 25648. It becomes 25659 only when the optional token is
        /// present and the token Expect requires after it is consumed.
        /// </summary>
        private void BuildNamedClause(out string result)
        {
            string name;
            string option = StringTable.GetString(25648);
            Expect(Constants.GetInt(10303));
            Expect(Constants.GetInt(10307));
            ParseValue(out name);
            if (Session.CurrentToken == Constants.GetInt(10311))
            {
                Advance();
                Expect(Constants.GetInt(10315));
                option = StringTable.GetString(25659);
            }
            Expect(Constants.GetInt(10319));
            string[] parts = new string[Constants.GetInt(10323)];
            parts[Constants.GetInt(10327)] = StringTable.GetString(25668);
            parts[Constants.GetInt(10331)] = name;
            parts[Constants.GetInt(10335)] = StringTable.GetString(13254);
            parts[Constants.GetInt(10339)] = option;
            parts[Constants.GetInt(10343)] = StringTable.GetString(9786);
            result = string.Concat(parts);
        }
        /// <summary>
        /// Follows the same token pattern as BuildNamedClause but uses its own token codes and a
        /// different leading piece, 25685 instead of 25668. Keep the two methods in step if the
        /// output format changes.
        /// </summary>
        private void BuildConditionalClause(out string result)
        {
            string name;
            string option = StringTable.GetString(25648);
            Expect(Constants.GetInt(10347));
            Expect(Constants.GetInt(10351));
            ParseValue(out name);
            if (Session.CurrentToken == Constants.GetInt(10355))
            {
                Advance();
                Expect(Constants.GetInt(10359));
                option = StringTable.GetString(25659);
            }
            Expect(Constants.GetInt(10363));
            string[] parts = new string[Constants.GetInt(10367)];
            parts[Constants.GetInt(10371)] = StringTable.GetString(25685);
            parts[Constants.GetInt(10375)] = name;
            parts[Constants.GetInt(10379)] = StringTable.GetString(13254);
            parts[Constants.GetInt(10383)] = option;
            parts[Constants.GetInt(10387)] = StringTable.GetString(9786);
            result = string.Concat(parts);
        }
        /// <summary>
        /// Reads two required values, then one of four mode tokens, then any number of trailing
        /// items. Each trailing item is introduced by the token tested in the loop below.
        /// </summary>
        private void ReadStatement2(out string result)
        {
            string first = "";
            string second = "";
            string mode = "";
            string option = StringTable.GetString(25648);
            string extra = StringTable.GetString(25702);
            Expect(Constants.GetInt(10391));
            Expect(Constants.GetInt(10395));
            ParseValue(out first);
            Expect(Constants.GetInt(10399));
            ParseValue(out second);
            Expect(Constants.GetInt(10403));
            if (Session.CurrentToken == Constants.GetInt(10407))
            {
                Advance();
                mode = StringTable.GetString(25707);
            }
            else if (Session.CurrentToken == Constants.GetInt(10411))
            {
                Advance();
                mode = StringTable.GetString(25756);
            }
            else if (Session.CurrentToken == Constants.GetInt(10415))
            {
                Advance();
                mode = StringTable.GetString(25809);
            }
            else if (Session.CurrentToken == Constants.GetInt(10419))
            {
                Advance();
                mode = StringTable.GetString(25844);
            }
            else
            {
                // An unrecognised mode token is reported but not consumed, and mode stays empty in
                // the output.
                ReportError(Constants.GetInt(10423));
            }
            // Each pass either switches option to 25659 or reads a value into extra. Later passes
            // overwrite earlier ones, so with two trailing values only the last one reaches the
            // output. An item that is neither kind is reported, and the loop goes on only while
            // the current token still matches.
            while (Session.CurrentToken == Constants.GetInt(10439))
            {
                Advance();
                if (Session.CurrentToken == Constants.GetInt(10427))
                {
                    Advance();
                    option = StringTable.GetString(25659);
                }
                else if (IsExpressionStart(Constants.GetInt(10431)))
                {
                    ParseValue(out extra);
                }
                else
                {
                    ReportError(Constants.GetInt(10435));
                }
            }
            Expect(Constants.GetInt(10443));
            // Eleven pieces are written: the five captured strings, four separators and an opening
            // and a closing piece, in slot positions taken from Constants.
            string[] parts = new string[Constants.GetInt(10447)];
            parts[Constants.GetInt(10451)] = StringTable.GetString(25883);
            parts[Constants.GetInt(10455)] = first;
            parts[Constants.GetInt(10459)] = StringTable.GetString(13254);
            parts[Constants.GetInt(10463)] = second;
            parts[Constants.GetInt(10467)] = StringTable.GetString(13254);
            parts[Constants.GetInt(10471)] = mode;
            parts[Constants.GetInt(10475)] = StringTable.GetString(13254);
            parts[Constants.GetInt(10479)] = option;
            parts[Constants.GetInt(10483)] = StringTable.GetString(13254);
            parts[Constants.GetInt(10487)] = extra;
            parts[Constants.GetInt(10491)] = StringTable.GetString(25894);
            result = string.Concat(parts);
        }
        /// <summary>
        /// The first two branches set kind and set useKind from Constants. The last two set mode
        /// and leave useKind at its initial value from Constants 10495. So which of the two output
        /// forms is built depends on those constants, not only on which branch ran.
        /// </summary>
        private void ReadConditionalStatement(out string result)
        {
            string kind = "";
            string value = "";
            string mode = "";
            bool useKind = Constants.GetInt(10495) != 0;
            string extra = StringTable.GetString(25702);
            Expect(Constants.GetInt(10499));
            Expect(Constants.GetInt(10503));
            if (Session.CurrentToken == Constants.GetInt(10507))
            {
                Advance();
                kind = StringTable.GetString(25899);
                useKind = Constants.GetInt(10511) != 0;
            }
            else if (Session.CurrentToken == Constants.GetInt(10515))
            {
                Advance();
                kind = StringTable.GetString(25948);
                useKind = Constants.GetInt(10519) != 0;
            }
            else if (Session.CurrentToken == Constants.GetInt(10523))
            {
                Advance();
                mode = StringTable.GetString(26001);
            }
            else if (Session.CurrentToken == Constants.GetInt(10527))
            {
                Advance();
                mode = StringTable.GetString(26030);
            }
            else
            {
                // On an unmatched token, kind and mode both stay empty and useKind keeps its
                // initial value.
                ReportError(Constants.GetInt(10531));
            }
            Expect(Constants.GetInt(10535));
            ParseValue(out value);
            // extra is parsed whenever its token is present, which keeps the token position
            // correct. However, only the kind form below includes extra; the mode form leaves it
            // out.
            if (Session.CurrentToken == Constants.GetInt(10539))
            {
                Advance();
                ParseValue(out extra);
            }
            Expect(Constants.GetInt(10543));
            if (useKind)
            {
                // The kind form has seven pieces: an opening piece, kind, value and extra with two
                // separators, and the closing piece 26100, which the mode form shares.
                string[] kindParts = new string[Constants.GetInt(10547)];
                kindParts[Constants.GetInt(10551)] = StringTable.GetString(26061);
                kindParts[Constants.GetInt(10555)] = kind;
                kindParts[Constants.GetInt(10559)] = StringTable.GetString(13254);
                kindParts[Constants.GetInt(10563)] = value;
                kindParts[Constants.GetInt(10567)] = StringTable.GetString(13254);
                kindParts[Constants.GetInt(10571)] = extra;
                kindParts[Constants.GetInt(10575)] = StringTable.GetString(26100);
                result = string.Concat(kindParts);
                return;
            }
            // The mode form has five pieces: an opening piece, mode, a separator, value and the
            // shared closing piece.
            string[] modeParts = new string[Constants.GetInt(10579)];
            modeParts[Constants.GetInt(10583)] = StringTable.GetString(26105);
            modeParts[Constants.GetInt(10587)] = mode;
            modeParts[Constants.GetInt(10591)] = StringTable.GetString(13254);
            modeParts[Constants.GetInt(10595)] = value;
            modeParts[Constants.GetInt(10599)] = StringTable.GetString(26100);
            result = string.Concat(modeParts);
        }
        /// <summary>
        /// Uses the same pattern as ReadOptionalTag with different token codes. The optional pair
        /// is consumed when present, and the result is always StringTable 26132.
        /// </summary>
        private void ReadOptionalBlock(out string result)
        {
            Expect(Constants.GetInt(10603));
            if (Session.CurrentToken == Constants.GetInt(10607))
            {
                Advance();
                Expect(Constants.GetInt(10611));
            }
            result = StringTable.GetString(26132);
        }
    }
}
