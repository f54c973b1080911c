namespace App.Archive
{
    using System;
    using System.CodeDom.Compiler;
    using System.IO;
    using PelleTec.Logic;

    /// <summary>
    /// Reads a script, translates it and compiles the translation into the class deriving from
    /// Script, created with the callbacks. Every failure goes to showCompilationError with its
    /// line, column and extract, and then null is returned.
    /// </summary>
    internal class ScriptLoader
    {
        /// <summary>
        /// Nothing says what extra carries, so it is taken and not used.
        /// </summary>
        public Script LoadScript(string scriptPath, Script.ShowMessageCallBackType showMessage, Script.ShowCompilationErrorCallBackType showCompilationError, Script.ShowFileOrFolderActionMessageCallbackType showFileOrFolderAction, Script.ReportFinishedCallbackType reportFinished, Script.ReportFileTransferProgressCallbackType reportProgress, string extra)
        {
            string[] lines = new string[0];
            ReportBuilder builder = null;
            try
            {
                lines = File.ReadAllLines(scriptPath);
                builder = new ReportBuilder(new SegmentCursor(scriptPath));
                builder.Compose();
            }
            catch (Exception e)
            {
                // The error is placed at the token the parse stopped on; without one (the file
                // could not be read) at line 0, column 0.
                SessionContext at = builder == null || builder.Session == null ? new SessionContext() : builder.Session;
                showCompilationError(e.Message, at.line, at.column, Extract(lines, at.line));
                return null;
            }
            foreach (OutputWriter.Error error in builder.Output.Errors)
            {
                showCompilationError(error.message, error.line, error.column, Extract(lines, error.line));
            }
            if (builder.Output.Count > 0)
            {
                return null;
            }
            return CompileScript(builder.Result, showMessage, showCompilationError, showFileOrFolderAction, reportFinished, reportProgress);
        }

        /// <summary>
        /// Compiles the translation in memory against this program and creates its first class
        /// deriving from Script. Compiler errors carry the line and column of the translation, so
        /// their extract is taken from it.
        /// </summary>
        internal Script CompileScript(string source, Script.ShowMessageCallBackType showMessage, Script.ShowCompilationErrorCallBackType showCompilationError, Script.ShowFileOrFolderActionMessageCallbackType showFileOrFolderAction, Script.ReportFinishedCallbackType reportFinished, Script.ReportFileTransferProgressCallbackType reportProgress)
        {
            CompilerParameters parameters = new CompilerParameters();
            parameters.GenerateInMemory = true;
            parameters.ReferencedAssemblies.Add(typeof(Script).Assembly.Location);
            parameters.ReferencedAssemblies.Add("System.dll");
            parameters.ReferencedAssemblies.Add("System.Core.dll");
            CompilerResults results = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
            string[] lines = source.Split('\n');
            foreach (CompilerError error in results.Errors)
            {
                if (!error.IsWarning)
                {
                    showCompilationError(error.ErrorText, error.Line, error.Column, Extract(lines, error.Line));
                }
            }
            if (results.Errors.HasErrors)
            {
                return null;
            }
            foreach (Type type in results.CompiledAssembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(Script)) && !type.IsAbstract)
                {
                    return (Script)Activator.CreateInstance(type, showMessage, showFileOrFolderAction, reportFinished, reportProgress);
                }
            }
            showCompilationError("the translation holds no class deriving from Script", 0, 0, Extract(lines, 0));
            return null;
        }

        /// <summary>
        /// The line of the error with the two lines before and the two after it; the number in
        /// each field's name is its distance from the error line. Lines past either end are "".
        /// </summary>
        private static Script.ScriptExtractToShowSyntaxError Extract(string[] lines, int line)
        {
            Script.ScriptExtractToShowSyntaxError extract = new Script.ScriptExtractToShowSyntaxError();
            extract.script_line_before_error_2 = LineAt(lines, line - 2);
            extract.script_line_before_error_1 = LineAt(lines, line - 1);
            extract.script_error_line_extract = LineAt(lines, line);
            extract.script_line_after_error_1 = LineAt(lines, line + 1);
            extract.script_line_after_error_2 = LineAt(lines, line + 2);
            return extract;
        }

        private static string LineAt(string[] lines, int line)
        {
            return line >= 1 && line <= lines.Length ? lines[line - 1].TrimEnd('\r') : "";
        }
    }
}
