namespace App.Archive
{
    partial class SftpStorage
    {
        /// <summary>
        /// Turns any failure into an ArchiveException, as FtpStorageProvider does for FTP. An
        /// ArchiveException passes through unchanged; a session failure with a status gives 3000
        /// plus that status; anything else keeps its message with code -1.
        /// </summary>
        private ArchiveException TranslateException(System.Exception exception)
        {
            if (exception.GetType() == typeof(ArchiveException))
            {
                return exception as ArchiveException;
            }
            Rebex.Net.NetworkSessionException session = exception as Rebex.Net.NetworkSessionException;
            if (session != null && session.Status != 0)
            {
                return new ArchiveException(session.Message, 3000 + (int)session.Status);
            }
            return new ArchiveException(exception.Message, -1);
        }
    }
}
