/*
 * Parses a run of small delimited clauses and turns each one into a result string. Each method
 * checks a fixed lead-in with Expect. It then either reads expressions through ReadExpression or
 * picks a keyword by comparing Session.Kind and calling Advance, and finishes with a closing
 * Expect. The output is assembled from StringTable entries: usually a fixed prefix, the read or
 * chosen text, and a shared closing entry. All methods move the same Session cursor, so each one
 * consumes its tokens in the order it checks them.
 */
namespace App.Archive
{
    using System;

    public partial class ReportBuilder
    {
        /// <summary>
        /// Accepts one of three token kinds between the lead-in and the closing Expect calls, and
        /// maps each kind to its own StringTable entry. For example, a current Kind equal to
        /// Constants.Get(10627) gives prefix 26298, then entry 26208, then 9786.
        /// </summary>
        private void ResolveThreeWayChoice(out string result)
        {
            // Starts empty, so a result is still built if no branch matches and ReportSyntaxError
            // returns instead of throwing.
            string choice = "";

            this.Expect(Constants.Get(10615));

            this.Expect(Constants.Get(10619));

            // Kind is compared before Advance, so Advance steps past exactly the token that
            // matched.
            if (this.Session.Kind == Constants.Get(10623))
            {
                this.Advance();

                choice = StringTable.Get(26165);
            }
            else if (this.Session.Kind == Constants.Get(10627))
            {
                this.Advance();

                choice = StringTable.Get(26208);
            }
            else if (this.Session.Kind == Constants.Get(10631))
            {
                this.Advance();

                choice = StringTable.Get(26253);
            }
            else
            {
                // No Advance happens here, so the unmatched token is still current when the
                // closing Expect below runs.
                this.ReportSyntaxError(Constants.Get(10635));
            }

            this.Expect(Constants.Get(10639));

            // Entry 9786 ends the result of every builder in this part of the class except the two
            // Confirm methods, which return a fixed string.
            result = StringTable.Get(26298) + choice + StringTable.Get(9786);
        }

        /// <summary>
        /// Same shape as ResolveThreeWayChoice with two choices. Entries 25659 and 25648 also serve
        /// as the flag values in BuildPairedResponse.
        /// </summary>
        private void ResolveTwoWayChoice(out string result)
        {
            string choice = "";

            this.Expect(Constants.Get(10643));

            this.Expect(Constants.Get(10647));

            if (this.Session.Kind == Constants.Get(10651))
            {
                this.Advance();

                choice = StringTable.Get(25659);
            }
            else if (this.Session.Kind == Constants.Get(10655))
            {
                this.Advance();

                choice = StringTable.Get(25648);
            }
            else
            {
                this.ReportSyntaxError(Constants.Get(10659));
            }

            this.Expect(Constants.Get(10663));

            result = StringTable.Get(26315) + choice + StringTable.Get(9786);
        }

        /// <summary>
        /// Wraps a single expression: two lead-in tokens, the text as ReadExpression returns it,
        /// then a closing token. The result is prefix 26338, that text, then 9786, with no trimming
        /// or escaping here.
        /// </summary>
        private void ReadFreeText(out string result)
        {
            this.Expect(Constants.Get(10667));

            this.Expect(Constants.Get(10671));

            string value;
            this.ReadExpression(out value);

            this.Expect(Constants.Get(10675));

            result = StringTable.Get(26338) + value + StringTable.Get(9786);
        }

        /// <summary>
        /// Same one-expression pattern as ReadFreeText, with its own token constants and prefix
        /// 26357.
        /// </summary>
        private void ReadEntryValue(out string result)
        {
            this.Expect(Constants.Get(10679));

            this.Expect(Constants.Get(10683));

            string value;
            this.ReadExpression(out value);

            this.Expect(Constants.Get(10687));

            result = StringTable.Get(26357) + value + StringTable.Get(9786);
        }

        /// <summary>
        /// Two-way choice with the same control flow as ResolveTwoWayChoice, but with its own
        /// tokens and output entries 26384 and 26419.
        /// </summary>
        private void ResolveAltTwoWayChoice(out string result)
        {
            string choice = "";

            this.Expect(Constants.Get(10691));

            this.Expect(Constants.Get(10695));

            if (this.Session.Kind == Constants.Get(10699))
            {
                this.Advance();

                choice = StringTable.Get(26384);
            }
            else if (this.Session.Kind == Constants.Get(10703))
            {
                this.Advance();

                choice = StringTable.Get(26419);
            }
            else
            {
                this.ReportSyntaxError(Constants.Get(10707));
            }

            this.Expect(Constants.Get(10711));

            result = StringTable.Get(26450) + choice + StringTable.Get(9786);
        }

        /// <summary>
        /// One-expression wrapper; only the token constants and prefix 26479 differ from
        /// ReadFreeText.
        /// </summary>
        private void ReadLabelValue(out string result)
        {
            this.Expect(Constants.Get(10715));

            this.Expect(Constants.Get(10719));

            string value;
            this.ReadExpression(out value);

            this.Expect(Constants.Get(10723));

            result = StringTable.Get(26479) + value + StringTable.Get(9786);
        }

        /// <summary>
        /// The inner part is optional. When Kind matches 10731, that token and the one after it are
        /// consumed; otherwise only the first Expect runs. The result is fixed entry 26502 either
        /// way, so the output does not show which path was taken.
        /// </summary>
        private void ConfirmOptionalStep(out string result)
        {
            this.Expect(Constants.Get(10727));

            if (this.Session.Kind == Constants.Get(10731))
            {
                this.Advance();

                this.Expect(Constants.Get(10735));
            }

            result = StringTable.Get(26502);
        }

        /// <summary>
        /// One-expression wrapper with its own tokens and prefix 26527, like the readers above.
        /// </summary>
        private void ReadQualifiedValue(out string result)
        {
            this.Expect(Constants.Get(10739));

            this.Expect(Constants.Get(10743));

            string value;
            this.ReadExpression(out value);

            this.Expect(Constants.Get(10747));

            result = StringTable.Get(26527) + value + StringTable.Get(9786);
        }

        private void ReadTaggedValue(out string result)
        {
            this.Expect(Constants.Get(10751));

            this.Expect(Constants.Get(10755));

            string value;
            this.ReadExpression(out value);

            this.Expect(Constants.Get(10759));

            result = StringTable.Get(26550) + value + StringTable.Get(9786);
        }

        private void ReadBoundedValue(out string result)
        {
            this.Expect(Constants.Get(10763));

            this.Expect(Constants.Get(10767));

            string value;
            this.ReadExpression(out value);

            this.Expect(Constants.Get(10771));

            result = StringTable.Get(26573) + value + StringTable.Get(9786);
        }

        /// <summary>
        /// Same optional shape as ConfirmOptionalStep, returning fixed entry 26586 whatever was
        /// read.
        /// </summary>
        private void ConfirmOptionalAction(out string result)
        {
            this.Expect(Constants.Get(10775));

            if (this.Session.Kind == Constants.Get(10779))
            {
                this.Advance();

                this.Expect(Constants.Get(10783));
            }

            result = StringTable.Get(26586);
        }

        /// <summary>
        /// One-expression wrapper; the result is prefix 26601, the expression, then 9786.
        /// </summary>
        private void ReadNamedValue(out string result)
        {
            this.Expect(Constants.Get(10787));

            this.Expect(Constants.Get(10791));

            string value;
            this.ReadExpression(out value);

            this.Expect(Constants.Get(10795));

            result = StringTable.Get(26601) + value + StringTable.Get(9786);
        }

        private void ReadIndexedValue(out string result)
        {
            this.Expect(Constants.Get(10799));

            this.Expect(Constants.Get(10803));

            string value;
            this.ReadExpression(out value);

            this.Expect(Constants.Get(10807));

            result = StringTable.Get(26614) + value + StringTable.Get(9786);
        }

        /// <summary>
        /// Reads two expressions separated by a token and joins them as prefix 26627, first value,
        /// separator 13254, second value, then 9786.
        /// </summary>
        private void ReadPairAndJoin(out string result)
        {
            this.Expect(Constants.Get(10811));

            this.Expect(Constants.Get(10815));

            string value;
            this.ReadExpression(out value);

            this.Expect(Constants.Get(10819));

            string secondValue;
            this.ReadExpression(out secondValue);

            this.Expect(Constants.Get(10823));

            // String.Concat joins by array index, so the output order comes from the index
            // constants, not from the order of these assignments. Any slot left unset stays null,
            // and String.Concat adds nothing for it.
            string[] parts = new string[Constants.Get(10827)];
            parts[Constants.Get(10831)] = StringTable.Get(26627);
            parts[Constants.Get(10835)] = value;
            parts[Constants.Get(10839)] = StringTable.Get(13254);
            parts[Constants.Get(10843)] = secondValue;
            parts[Constants.Get(10847)] = StringTable.Get(9786);

            result = String.Concat(parts);
        }

        /// <summary>
        /// One-expression wrapper with its own tokens and prefix 26650.
        /// </summary>
        private void ReadDelimitedValue(out string result)
        {
            this.Expect(Constants.Get(10851));

            this.Expect(Constants.Get(10855));

            string value;
            this.ReadExpression(out value);

            this.Expect(Constants.Get(10859));

            result = StringTable.Get(26650) + value + StringTable.Get(9786);
        }

        /// <summary>
        /// Extends the two-expression join with a trailing flag. The flag defaults to entry 25648
        /// and switches to 25659 only when the optional token pair follows the second expression.
        /// </summary>
        private void BuildPairedResponse(out string result)
        {
            string value, secondValue;

            string choice = StringTable.Get(25648);

            this.Expect(Constants.Get(10863));

            this.Expect(Constants.Get(10867));

            this.ReadExpression(out value);

            this.Expect(Constants.Get(10871));

            this.ReadExpression(out secondValue);

            // Checked after the second expression and before the closing Expect. If the token is
            // absent, nothing is consumed and the default flag stands.
            if (this.Session.Kind == Constants.Get(10875))
            {
                this.Advance();

                this.Expect(Constants.Get(10879));

                choice = StringTable.Get(25659);
            }

            this.Expect(Constants.Get(10883));

            string[] parts = new string[Constants.Get(10887)];
            parts[Constants.Get(10891)] = StringTable.Get(26673);
            parts[Constants.Get(10895)] = value;
            parts[Constants.Get(10899)] = StringTable.Get(13254);
            parts[Constants.Get(10903)] = secondValue;
            parts[Constants.Get(10907)] = StringTable.Get(13254);
            parts[Constants.Get(10911)] = choice;
            parts[Constants.Get(10915)] = StringTable.Get(9786);

            result = String.Concat(parts);
        }

        /// <summary>
        /// Picks one of two keyword entries first, then reads one expression. It joins them as
        /// prefix 26686, choice, separator 13254, expression, then 9786.
        /// </summary>
        private void BuildTaggedPair(out string result)
        {
            string secondValue;

            string choice = "";

            this.Expect(Constants.Get(10919));

            this.Expect(Constants.Get(10923));

            if (this.Session.Kind == Constants.Get(10927))
            {
                this.Advance();

                choice = StringTable.Get(26001);
            }
            else if (this.Session.Kind == Constants.Get(10931))
            {
                this.Advance();

                choice = StringTable.Get(26030);
            }
            else
            {
                // If this returns instead of throwing, choice stays empty and the output holds
                // only the prefix, separator, expression and closing entry.
                this.ReportSyntaxError(Constants.Get(10935));
            }

            this.Expect(Constants.Get(10939));

            this.ReadExpression(out secondValue);

            this.Expect(Constants.Get(10943));

            // As in ReadPairAndJoin, the index constants rather than line order decide where each
            // piece lands in the joined string.
            string[] parts = new string[Constants.Get(10947)];

            parts[Constants.Get(10951)] = StringTable.Get(26686);
            parts[Constants.Get(10955)] = choice;
            parts[Constants.Get(10959)] = StringTable.Get(13254);
            parts[Constants.Get(10963)] = secondValue;

            parts[Constants.Get(10967)] = StringTable.Get(9786);
            result = String.Concat(parts);
        }
    }
}
