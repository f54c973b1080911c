namespace App.Archive
{
    /// <summary>
    /// Reads the script and scans it into tokens linked through Next: words and numbers, quoted
    /// strings and single symbols, with blanks and line ends skipped. Lines and columns count
    /// from 1.
    /// </summary>
    public partial class SegmentCursor
    {
        /// <summary>
        /// Where the last token started, so CopyStateFrom can scan again behind it.
        /// </summary>
        private class ScanState
        {
            public int startOffset;
            public int flags;
            public int column;
            public int blockSize;
        }

        private string buffer;

        // Reading head: its Offset is the next character to read.
        private SessionContext Session = new SessionContext();

        private SessionContext activeState;

        private SessionContext cursor;

        private ScanState scanState = new ScanState();

        // Current character, -1 at the end of the text.
        private int ch;

        // Line of the current character.
        private int flags = 1;

        private int column;

        // Offset of the current character.
        private int blockSize;

        // Length of the last token's text.
        private int bufferLength;

        public SegmentCursor(string fileName)
        {
            buffer = System.IO.File.ReadAllText(fileName);
            Advance();
            // The first token hangs behind an empty one, so AdvanceHead and SeekNextSegment
            // start alike.
            activeState = cursor = new SessionContext();
        }

        private void Advance()
        {
            if (ch == '\n')
            {
                flags++;
                column = 0;
            }
            column++;
            blockSize = Session.Offset;
            if (Session.Offset < buffer.Length)
            {
                ch = buffer[Session.Offset];
                Session.Offset++;
            }
            else
            {
                ch = -1;
            }
        }

        private SessionContext CreateSegment()
        {
            while (ch == ' ' || ch == '\t' || ch == '\r' || ch == '\n')
            {
                Advance();
            }
            scanState.startOffset = blockSize;
            scanState.flags = flags;
            scanState.column = column;
            scanState.blockSize = blockSize;
            if (ch >= 0 && (char.IsLetterOrDigit((char)ch) || ch == '_'))
            {
                while (ch >= 0 && (char.IsLetterOrDigit((char)ch) || ch == '_'))
                {
                    Advance();
                }
            }
            else if (ch == '"' || ch == '\'')
            {
                int quote = ch;
                Advance();
                while (ch >= 0 && ch != quote && ch != '\n')
                {
                    Advance();
                }
                if (ch == quote)
                {
                    Advance();
                }
            }
            else if (ch >= 0)
            {
                Advance();
            }
            SessionContext token = new SessionContext();
            token.Offset = scanState.startOffset;
            token.line = scanState.flags;
            token.column = scanState.column;
            token.text = buffer.Substring(token.Offset, blockSize - token.Offset);
            bufferLength = token.text.Length;
            // Only the end of the text gives an empty token: kind 0. Which kind of the grammar a
            // word, number, string or symbol is lives in the hidden table, so each other token
            // gets the kind one past the highest that SeekNextSegment reads.
            token.kind = bufferLength == 0 ? 0 : Constants.GetInt(17559) + 1;
            return token;
        }
    }
}
