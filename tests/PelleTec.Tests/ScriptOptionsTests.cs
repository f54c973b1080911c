/*
 * Tests that ScriptOptions written with ToXml and read back through the string constructor keeps
 * only the fields that belong to its Level. Filled sets every field, so each round trip shows what
 * is kept and what returns to its default.
 */
using App.Archive;
using PelleTec.Logic;
using Xunit;

namespace PelleTec.Tests
{
    public class ScriptOptionsTests
    {
        /// <summary>
        /// Every field gets a value that is not a default, so any dropped field is visible.
        /// </summary>
        private static ScriptOptions Filled(ScriptOptions.OptionLevel level)
        {
            return new ScriptOptions
            {
                Level = level,
                Title = "title",
                MessageDisplayStyle = Script.MessageStyle.Error,
                SyntaxErrorText = "bad token",
                SyntaxErrorLine = 3,
                SyntaxErrorColumn = 7,
                SyntaxErrorExtract = new Script.ScriptExtractToShowSyntaxError { script_error_line_extract = "GET x" },
                FileName = "a.txt",
                FolderName = "in",
                FilePath = "/in/a.txt",
                FileCount = 2,
                FirstSize = 10,
                SecondSize = 20,
                TotalSize = 30,
                RetryCount = 4,
                IsEnabled = true
            };
        }

        [Fact]
        public void RoundTripKeepsOnlyTheFieldsOfItsLevel()
        {
            // Extended keeps the file fields, but Title returns as "", SyntaxErrorText as null and
            // TotalSize as 0.
            ScriptOptions extended = new ScriptOptions(Filled(ScriptOptions.OptionLevel.Extended).ToXml());
            Assert.Equal(ScriptOptions.OptionLevel.Extended, extended.Level);
            Assert.Equal("a.txt", extended.FileName);
            Assert.Equal("/in/a.txt", extended.FilePath);
            Assert.Equal(2, extended.FileCount);
            Assert.Equal("", extended.Title);
            Assert.Null(extended.SyntaxErrorText);
            Assert.Equal(0, extended.TotalSize);

            // Standard keeps the syntax error fields, including the extract, but not FileName.
            ScriptOptions standard = new ScriptOptions(Filled(ScriptOptions.OptionLevel.Standard).ToXml());
            Assert.Equal("bad token", standard.SyntaxErrorText);
            Assert.Equal(7, standard.SyntaxErrorColumn);
            Assert.Equal("GET x", standard.SyntaxErrorExtract.script_error_line_extract);
            Assert.Null(standard.FileName);

            // Unset keeps Title and the message style, but not RetryCount.
            ScriptOptions unset = new ScriptOptions(Filled(ScriptOptions.OptionLevel.Unset).ToXml());
            Assert.Equal("title", unset.Title);
            Assert.Equal(Script.MessageStyle.Error, unset.MessageDisplayStyle);
            Assert.Equal(0, unset.RetryCount);

            // Custom keeps its Level, but Title and IsEnabled return to their defaults.
            ScriptOptions custom = new ScriptOptions(Filled(ScriptOptions.OptionLevel.Custom).ToXml());
            Assert.Equal(ScriptOptions.OptionLevel.Custom, custom.Level);
            Assert.Equal("", custom.Title);
            Assert.False(custom.IsEnabled);
        }

        [Fact]
        public void InputThatIsNotScriptOptionsLeavesTheDefaults()
        {
            // A root element other than ScriptOptions is ignored, and null input also gives the
            // defaults without throwing. Title defaults to "", not null.
            ScriptOptions options = new ScriptOptions("<Other><Level>Verbose</Level></Other>");
            Assert.Equal(ScriptOptions.OptionLevel.Unset, options.Level);
            Assert.Equal("", options.Title);
            Assert.Equal(ScriptOptions.OptionLevel.Unset, new ScriptOptions((string)null).Level);
        }
    }
}
