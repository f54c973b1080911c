namespace App.Archive
{
    /// <summary>
    /// Keeps the errors the parser reports, each with the line and column it was found at.
    /// </summary>
    public class OutputWriter
    {
        public class Error
        {
            public int line;
            public int column;
            public string message;
        }

        public System.Collections.Generic.List<Error> Errors = new System.Collections.Generic.List<Error>();

        public int Count
        {
            get
            {
                return Errors.Count;
            }
        }

        public void WriteCode(int line, int column, int code)
        {
            // The text of each code is in the hidden table, so the message names the code.
            WriteText(line, column, "syntax error " + code);
        }

        public void WriteText(int line, int column, string message)
        {
            Error error = new Error();
            error.line = line;
            error.column = column;
            error.message = message;
            Errors.Add(error);
        }
    }
}
