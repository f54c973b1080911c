using System;
using System.IO;
using App.Archive;
using PelleTec.Logic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelleTec.Tests
{
    /// <summary>
    /// A script as a translated one is built: a Script subclass with Launcher's four callbacks.
    /// Body runs inside Run(), so it may call the protected script commands.
    /// </summary>
    public class LauncherScript : Script
    {
        public Action<LauncherScript> Body;

        public LauncherScript(Action<LauncherScript> body)
            : base(Launcher.ShowMessage, Launcher.ShowFileOrFolderAction, Launcher.ReportFinished, Launcher.ReportFileTransferProgress)
        {
            Body = body;
        }

        public override void Run()
        {
            Body(this);
        }

        /// <summary>Runs the body and returns what Launcher's callbacks printed.</summary>
        public static string RunAndCapture(Action<LauncherScript> body)
        {
            return Capture(() => new LauncherScript(body).Run());
        }

        public static string Capture(Action action)
        {
            TextWriter saved = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(saved);
            }
            return writer.ToString();
        }
    }
}
