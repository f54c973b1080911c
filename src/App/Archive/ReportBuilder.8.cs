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
        private void BuildHeaderLine(out string result)
        {
            result = "";
            EmitAndAdvance(Session.kind);
        }
        private void BuildDetailLine(out string result)
        {
            result = "";
            EmitAndAdvance(Session.kind);
        }
        private void BuildTrailerLine(out string result)
        {
            result = "";
            EmitAndAdvance(Session.kind);
        }
        private void GetPrefixText(out string result)
        {
            result = "";
            EmitAndAdvance(Session.kind);
        }
        private void GetSuffixText(out string result)
        {
            result = "";
            EmitAndAdvance(Session.kind);
        }
        private void BuildFooterLine(out string result)
        {
            result = "";
            EmitAndAdvance(Session.kind);
        }
        private void GetStatusText(out string result)
        {
            result = "";
            EmitAndAdvance(Session.kind);
        }
        private void GetModeText(out string result)
        {
            result = "";
            EmitAndAdvance(Session.kind);
        }
        private void BuildClosingLine(out string result)
        {
            result = "";
            EmitAndAdvance(Session.kind);
        }
        private void BuildConditionalLine(out string result)
        {
            result = "";
            EmitAndAdvance(Session.kind);
        }
        private void BuildSwitchLine(out string result)
        {
            result = "";
            EmitAndAdvance(Session.kind);
        }
        private void BuildSignatureLine(out string result)
        {
            result = "";
            EmitAndAdvance(Session.kind);
        }
        private void BuildAlternative(out string result)
        {
            result = "";
            EmitAndAdvance(Session.kind);
        }
        private void ReadExpression(out string result)
        {
            result = "";
            EmitAndAdvance(Session.kind);
        }
        private void ReadName(out string result)
        {
            result = "";
            EmitAndAdvance(Session.kind);
        }
    }
}
