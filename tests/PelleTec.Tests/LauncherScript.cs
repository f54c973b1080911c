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
    /// Each test class derives from it and calls the protected script commands on itself.
    /// </summary>
    public abstract class LauncherScript : Script
    {
        protected LauncherScript()
            : base(Launcher.ShowMessage, Launcher.ShowFileOrFolderAction, Launcher.ReportFinished, Launcher.ReportFileTransferProgress)
        {
        }

        public override void Run()
        {
        }

        /// <summary>Runs the action and returns what Launcher's callbacks printed.</summary>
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
