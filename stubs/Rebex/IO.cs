// Stand-in for the paid Rebex library's Rebex.IO transfer options; Sftp.cs hands the transfers on
// to SSH.NET 2023.0.0.
namespace Rebex.IO
{
    public enum TraversalMode
    {
        TopDirectoryOnly
    }

    public enum TransferMethod
    {
        Copy
    }

    public enum ActionOnExistingFiles
    {
        OverwriteAll
    }
}
