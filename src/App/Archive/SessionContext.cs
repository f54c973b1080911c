namespace App.Archive
{
    /// <summary>
    /// One token of the script: its kind, text, place in the text and the token after it. The
    /// parser files read the kind and the text under several names; each name is the one field.
    /// </summary>
    public class SessionContext
    {
        public int kind;
        public string text;
        public int line;
        public int column;
        public int Offset;
        public SessionContext Next;

        public int Kind { get { return kind; } }
        public int CurrentToken { get { return kind; } }
        public int TokenKind { get { return kind; } }
        public int Token { get { return kind; } }
        public int Count { get { return kind; } }
        public string Text { get { return text; } set { text = value; } }
        // The script is scanned as text, so a token's position is its offset.
        public int Position { get { return Offset; } }
    }
}
