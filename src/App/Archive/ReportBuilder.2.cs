/*
 * Builds output text from the input read through Session and Current. Most methods consume input
 * with ExpectKind and NextToken and join StringTable entries around the text returned by nested
 * reads. ReadSymbol chooses a builder from the kind value in Session, and ReadValue falls back to
 * it when no direct case applies. ReadList folds separated statements into nested text.
 * Identifiers are trimmed and uppercased before they are passed to AddName, and RegisterName adds
 * each new name to pendingItems only when no existing entry matches it.
 */
using System;
namespace App.Archive
{
    public partial class ReportBuilder
    {
        /// <summary>
        /// Dispatches on the current kind and leaves the text produced by the chosen builder in
        /// result. Each listed offset calls exactly one method.
        /// </summary>
        private void ReadSymbol(out string result)
        {
            // The default branch never assigns result, so this initial empty string is what
            // callers receive for an unmatched kind.
            result = "";
            // The kind is made relative to Constants.Get(9983) before matching. For example,
            // Session.Kind equal to that constant plus 13 selects BuildNamedClause, and that
            // constant plus 0 selects BuildFullRecord.
            switch (Session.Kind - Constants.Get(9983))
            {
                case 0:
                    BuildFullRecord(out result);
                    break;
                case 2:
                    ReadOptionalTag(out result);
                    break;
                case 3:
                    ResolveKeyword(out result);
                    break;
                case 10:
                    ReadWrappedValue(out result);
                    break;
                case 13:
                    BuildNamedClause(out result);
                    break;
                case 15:
                    BuildConditionalClause(out result);
                    break;
                case 16:
                    ReadStatement2(out result);
                    break;
                case 21:
                    ReadConditionalStatement(out result);
                    break;
                case 24:
                    ReadOptionalBlock(out result);
                    break;
                case 25:
                    ResolveThreeWayChoice(out result);
                    break;
                case 29:
                    ResolveTwoWayChoice(out result);
                    break;
                case 32:
                    ReadFreeText(out result);
                    break;
                case 33:
                    ReadEntryValue(out result);
                    break;
                case 34:
                    ResolveAltTwoWayChoice(out result);
                    break;
                case 37:
                    ReadLabelValue(out result);
                    break;
                case 38:
                    ConfirmOptionalStep(out result);
                    break;
                case 39:
                    ReadQualifiedValue(out result);
                    break;
                case 40:
                    ReadTaggedValue(out result);
                    break;
                case 41:
                    ReadBoundedValue(out result);
                    break;
                case 42:
                    ConfirmOptionalAction(out result);
                    break;
                case 43:
                    ReadNamedValue(out result);
                    break;
                case 44:
                    ReadIndexedValue(out result);
                    break;
                case 49:
                    ReadPairAndJoin(out result);
                    break;
                // The cases are not in numeric order. A switch matches by value, so the order does
                // not change which builder runs.
                case 46:
                    ReadDelimitedValue(out result);
                    break;
                case 45:
                    BuildPairedResponse(out result);
                    break;
                case 47:
                    BuildTaggedPair(out result);
                    break;
                case 48:
                    BuildHeaderLine(out result);
                    break;
                case 50:
                    BuildDetailLine(out result);
                    break;
                case 51:
                    BuildTrailerLine(out result);
                    break;
                case 52:
                    GetPrefixText(out result);
                    break;
                case 55:
                    GetSuffixText(out result);
                    break;
                case 56:
                    BuildFooterLine(out result);
                    break;
                case 58:
                    GetStatusText(out result);
                    break;
                case 59:
                    GetModeText(out result);
                    break;
                case 61:
                    BuildClosingLine(out result);
                    break;
                case 62:
                    BuildConditionalLine(out result);
                    break;
                // Offsets 71 and 72 both go to BuildSwitchLine.
                case 71:
                case 72:
                    BuildSwitchLine(out result);
                    break;
                case 63:
                    BuildSignatureLine(out result);
                    break;
                case 65:
                    BuildReport(out result);
                    break;
                case 70:
                    FormatLabel(out result);
                    break;
                case 86:
                    FormatTitle(out result);
                    break;
                case 87:
                    BuildStatus(out result);
                    break;
                case 88:
                    FormatFooter(out result);
                    break;
                case 89:
                    GetStatusText2(out result);
                    break;
                case 90:
                    BuildDetailedReport(out result);
                    break;
                case 91:
                    FormatCode(out result);
                    break;
                case 60:
                    FormatError(out result);
                    break;
                case 97:
                    FormatWarning(out result);
                    break;
                case 64:
                    BuildPairReport(out result);
                    break;
                case 85:
                    BuildPairSummary(out result);
                    break;
                case 92:
                    BuildFullReport(out result);
                    break;
                case 95:
                    BuildSectionWithFlag(out result);
                    break;
                case 12:
                    BuildPlainSection(out result);
                    break;
                case 11:
                    BuildPrefixedValue(out result);
                    break;
                case 98:
                    BuildValuePair(out result);
                    break;
                case 99:
                    BuildTypedBlock(out result);
                    break;
                case 104:
                    BuildSingleValue(out result);
                    break;
                case 105:
                    BuildLongRecord(out result);
                    break;
                case 106:
                    BuildWrappedValue(out result);
                    break;
                case 107:
                    BuildWrappedAlt(out result);
                    break;
                case 108:
                    BuildWrappedB(out result);
                    break;
                case 109:
                    SelectKeyword(out result);
                    break;
                case 111:
                    BuildOptionalEnd(out result);
                    break;
                case 112:
                    BuildTaggedValue(out result);
                    break;
                default:
                    // An unrecognised offset is passed to EmitAndAdvance with its own constant,
                    // and result stays empty.
                    EmitAndAdvance(Constants.Get(9987));
                    break;
            }
        }
        /// <summary>
        /// Reads two fixed kinds, a list, and one more kind, then a body and an optional second
        /// body. It then requires two closing kinds. The text is assembled as the pieces are read.
        /// </summary>
        private void ReadCall(out string result)
        {
            ExpectKind(Constants.Get(9991));
            ExpectKind(Constants.Get(9995));
            string listText;
            ReadList(out listText);
            ExpectKind(Constants.Get(9999));
            // The list text sits between two table entries. StringTable.Get(24896) is shared with
            // ReadSimpleCall, so the two outputs begin alike apart from their first entry.
            result = StringTable.Get(24853) + listText + StringTable.Get(24896);
            string bodyText;
            ParseList(out bodyText);
            result = result + bodyText;
            result = result + StringTable.Get(24909);
            // The second body is read only when the current kind equals Constants.Get(10003). That
            // token is consumed first, so ParseList starts after it. Without a match, result ends
            // with StringTable.Get(24909).
            if (Session.Kind == Constants.Get(10003))
            {
                NextToken();
                string elseText;
                ParseList(out elseText);
                result = result +
                    StringTable.Get(24918) + elseText +
                    StringTable.Get(24935);
            }
            // These closing checks run after result is fully built, in both the branch and the
            // no-branch case.
            ExpectKind(Constants.Get(10007));
            ExpectKind(Constants.Get(10011));

        }
        /// <summary>
        /// Follows the same shape as ReadCall but has no optional part. Its closing entry is
        /// appended only after both final ExpectKind calls.
        /// </summary>
        private void ReadSimpleCall(out string result)
        {
            ExpectKind(Constants.Get(10015));
            ExpectKind(Constants.Get(10019));
            string listText;
            ReadList(out listText);
            ExpectKind(Constants.Get(10023));
            result = StringTable.Get(24942) + listText + StringTable.Get(24896);
            string bodyText;
            ParseList(out bodyText);
            result = result + bodyText;
            ExpectKind(Constants.Get(10027));
            ExpectKind(Constants.Get(10031));
            // This is the same table entry ReadCall appends after its optional second body.
            result = result + StringTable.Get(24935);
        }
        /// <summary>
        /// Normalises the current text into a name, returns it behind a table prefix, and records
        /// it in pendingItems if it is not already matched there.
        /// </summary>
        private void RegisterName(out string result)
        {
            // The closure carries the expected name so that its Matches method can be passed to
            // List.Exists as the predicate.
            ReportBuilder.AlternateValueMatchClosure closure = new ReportBuilder.AlternateValueMatchClosure();

            ExpectKind(Constants.Get(10035));
            ExpectKind(Constants.Get(10039));
            string trimChars = StringTable.Get(24792);
            // Trim removes the listed characters only at the two ends of the text, never inside
            // it.
            string trimmed = Current.Text.Trim(trimChars.ToCharArray());
            // Uppercasing makes inputs such as "abc" and "ABC" produce the same expected value.
            closure.expected = trimmed.ToUpper();
            result = StringTable.Get(24991) + closure.expected;
            // An entry is added only when no existing one satisfies closure.Matches. Repeated
            // registrations therefore do not grow the list with matching duplicates.
            if (!pendingItems.Exists(closure.Matches))
            {
                pendingItems.Add(closure.expected);
            }
        }
        /// <summary>
        /// Reads two identifiers and then a list, and wraps them in table text. The second name
        /// appears three times and the first name once.
        /// </summary>
        private void BuildQuery(out string result)
        {
            string secondName;
            string firstName;
            string listText;
            // The position is captured before any token is consumed. This start value is reused in
            // the text below.
            string position = Session.Position.ToString();

            ExpectKind(Constants.Get(10043));
            ReadIdentifier(out firstName);
            ExpectKind(Constants.Get(10047));
            ReadIdentifier(out secondName);
            result = StringTable.Get(25002) + secondName +
            StringTable.Get(25021) + position + StringTable.Get(25034) + secondName + StringTable.Get(25039);
            // Session.Position is read again at this point, after both identifiers are read. It
            // can therefore differ from the position captured at the start.
            result = result + StringTable.Get(25169) + Session.Position.ToString() + StringTable.Get(7812) + secondName +
            StringTable.Get(25021) + position + StringTable.Get(25216);
            result = result + firstName + StringTable.Get(25225) + Session.Position.ToString() + StringTable.Get(25246);
            ParseList(out listText);
            // The list text is placed before the closing entry, and the two final kinds are
            // checked only after the text is complete.
            result = result + listText + StringTable.Get(25253);
            ExpectKind(Constants.Get(10143));
            ExpectKind(Constants.Get(10147));
        }

        /// <summary>
        /// Every identifier read here is trimmed, uppercased and passed to AddName. For example,
        /// BuildQuery records both of its names this way.
        /// </summary>
        private void ReadIdentifier(out string name)
        {
            ExpectKind(Constants.Get(10151));
            // This trim set comes from a different table entry than the one RegisterName uses.
            string trimChars = StringTable.Get(1785);
            name = Current.Text.Trim(trimChars.ToCharArray()).ToUpper();
            AddName(name);
        }
        /// <summary>
        /// Reads one statement, then keeps reading while the separator kind is current, nesting the
        /// results from the left.
        /// </summary>
        private void ReadList(out string result)
        {
            string previous = "";
            string next = "";
            // With no separator, result is this single statement unchanged.
            ReadStatement(out result);
            while (
                Session.Kind == Constants.Get(10179)
                )
            {
                // The previous text is saved because the out parameter is overwritten by the wrap
                // below.
                previous = result;
                NextToken();
                ReadStatement(out next);
                // Each step wraps the accumulated text and the new statement together. For
                // statements A, B and C this gives wrap(wrap(A, B), C).
                result = StringTable.Get(25260) + previous + StringTable.Get(13254) + next + StringTable.Get(9786);
            }
        }
        /// <summary>
        /// Chooses how to read a value from the current kind, trying the direct cases before
        /// falling back to ReadSymbol.
        /// </summary>
        private void ReadValue(out string value)
        {
            // Out parameters must be assigned on every path. The final error path leaves this
            // empty string as the value.
            value = "";
            if (Session.Kind == Constants.Get(10183))
            {
                // No NextToken call is needed here, because ReadIdentifier consumes its own token
                // through ExpectKind.
                ReadIdentifier(out value);
                return;
            }
            if (Session.Kind == Constants.Get(10187))
            {
                NextToken();
                value = QuoteLiteral(Current.Text);
                return;
            }
            // This kind is handled the same way as the previous one, by advancing and passing the
            // token text to QuoteLiteral.
            if (Session.Kind == Constants.Get(10191))
            {
                NextToken();
                value = QuoteLiteral(Current.Text);
                return;
            }
            if (Session.Kind == Constants.Get(10195))
            {
                NextToken();
                // This kind is not passed to QuoteLiteral. Instead, the same table entry is placed
                // on both sides of the token text.
                value = StringTable.Get(13040) + Current.Text.ToString() + StringTable.Get(13040);
                return;
            }
            // The general dispatcher is used only when CanFollow accepts the given constant.
            if (CanFollow(Constants.Get(10199)))
            {
                ReadSymbol(out value);
                return;
            }
            // When no case applies, EmitAndAdvance is called with this constant and the value
            // stays empty.
            EmitAndAdvance(Constants.Get(10203));
        }
    }
}
