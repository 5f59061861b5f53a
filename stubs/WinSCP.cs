// Replacement for the WinSCP .NET assembly, which is not served here and drives WinSCP.exe,
// a Windows program. It hands the transfers on to FluentFTP.
namespace WinSCP
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using FluentFTP;

    public enum Protocol
    {
        Ftp
    }

    public enum FtpSecure
    {
        None,
        Explicit
    }

    public enum TransferMode
    {
        Binary
    }

    public sealed class SessionOptions
    {
        public Protocol Protocol { get; set; }
        public string HostName { get; set; }
        public int PortNumber { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public FtpSecure FtpSecure { get; set; }
    }

    public sealed class TransferOptions
    {
        public TransferMode TransferMode { get; set; }
    }

    public sealed class TransferOperationResult
    {
        internal readonly List<FtpResult> results = new List<FtpResult>();

        public void Check()
        {
            FtpResult failed = results.Find(r => r.IsFailed);
            if (failed != null)
            {
                throw new IOException("Transfer of " + failed.LocalPath + " failed", failed.Exception);
            }
        }
    }

    public sealed class Session : IDisposable
    {
        private FtpClient client;

        // The server's certificate is checked against the system's trust store.
        public void Open(SessionOptions options)
        {
            client = new FtpClient(options.HostName, options.UserName, options.Password, options.PortNumber);
            client.Config.EncryptionMode = options.FtpSecure == FtpSecure.Explicit ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None;
            client.Connect();
        }

        // Uploads a file, or a folder with its content, as remotePath. Only remove=false is called.
        public TransferOperationResult PutFiles(string localPath, string remotePath, bool remove, TransferOptions options)
        {
            TransferOperationResult result = new TransferOperationResult();
            if (Directory.Exists(localPath))
            {
                result.results.AddRange(client.UploadDirectory(localPath, remotePath));
            }
            else
            {
                FtpStatus status = client.UploadFile(localPath, remotePath, FtpRemoteExists.Overwrite, true);
                result.results.Add(new FtpResult { LocalPath = localPath, RemotePath = remotePath, IsFailed = status == FtpStatus.Failed });
            }
            return result;
        }

        // Downloads the content of the remote folder into the local folder. Only remove=false is called.
        public TransferOperationResult GetFiles(string remotePath, string localPath, bool remove, TransferOptions options)
        {
            TransferOperationResult result = new TransferOperationResult();
            result.results.AddRange(client.DownloadDirectory(localPath, remotePath, FtpFolderSyncMode.Update, FtpLocalExists.Overwrite));
            return result;
        }

        public void Dispose()
        {
            if (client != null)
            {
                client.Dispose();
            }
        }
    }
}
