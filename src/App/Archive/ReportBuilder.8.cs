/*
 * Gives the parser's shared helpers extra names and stands in for grammar rules that produce no
 * text. Each alias forwards its argument unchanged: Expect goes to ExpectKind, Advance to
 * NextToken, the three error names to EmitAndAdvance, and IsExpressionStart, IsNext and InSet to
 * CanFollow. A caller using any alias therefore gets exactly the behaviour of its target. Every
 * Build and Get rule below routes through NotInGrammar, so all of them act alike.
 */
namespace App.Archive
{
    public partial class ReportBuilder
    {
        // The helpers under the other names the parser parts call them by.
        private void Expect(int kind)
        {
            ExpectKind(kind);
        }
        private void Advance()
        {
            NextToken();
        }
        private void ReportError(int code)
        {
            EmitAndAdvance(code);
        }
        private void ReportSyntaxError(int code)
        {
            EmitAndAdvance(code);
        }
        private void SyntaxError(int code)
        {
            EmitAndAdvance(code);
        }
        private bool IsExpressionStart(int set)
        {
            return CanFollow(set);
        }
        private bool IsNext(int set)
        {
            return CanFollow(set);
        }
        private bool InSet(int set)
        {
            return CanFollow(set);
        }

        // Only the hidden grammar defines these: each reports the current token and yields no text.
        private void BuildHeaderLine(out string result) { NotInGrammar(out result); }
        private void BuildDetailLine(out string result) { NotInGrammar(out result); }
        private void BuildTrailerLine(out string result) { NotInGrammar(out result); }
        private void GetPrefixText(out string result) { NotInGrammar(out result); }
        private void GetSuffixText(out string result) { NotInGrammar(out result); }
        private void BuildFooterLine(out string result) { NotInGrammar(out result); }
        private void GetStatusText(out string result) { NotInGrammar(out result); }
        private void GetModeText(out string result) { NotInGrammar(out result); }
        private void BuildClosingLine(out string result) { NotInGrammar(out result); }
        private void BuildConditionalLine(out string result) { NotInGrammar(out result); }
        private void BuildSwitchLine(out string result) { NotInGrammar(out result); }
        private void BuildSignatureLine(out string result) { NotInGrammar(out result); }
        private void BuildAlternative(out string result) { NotInGrammar(out result); }
        private void ReadExpression(out string result) { NotInGrammar(out result); }
        private void ReadName(out string result) { NotInGrammar(out result); }
        /// <summary>
        /// Assigns the out text first, as C# requires of an out parameter, so the caller holds an
        /// empty string whenever EmitAndAdvance returns. The current token's kind is passed as the
        /// error code, so the report is tied to the token the parse stopped on.
        /// </summary>
        private void NotInGrammar(out string result)
        {
            result = "";
            EmitAndAdvance(Session.kind);
        }
    }
}
