using Renci.SshNet;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace SMART.Models
{
    /// <summary>
    /// Holds one SftpClient at a time; Connect must be called before any upload, otherwise
    /// client is null and the upload throws inside its try block and is only logged.
    /// </summary>
    internal class SFTPManager
    {
        private SftpClient client;
        private string host;
        private int port = 22; // Default SFTP port
        private string username;
        private string password;
        private string localDirectory;
        private string remoteDirectory;

        public SFTPManager(string host, int port, string username, string password, string localDirectory, string remoteDirectory)
        {
            this.host = host;
            this.port = port;
            this.username = username;
            this.password = password;
            this.localDirectory = localDirectory;
            this.remoteDirectory = remoteDirectory;
        }

        public void Connect()
        {
            // Each call creates a new client and disposes the previous one.
            client?.Dispose();
            client = new SftpClient(host, port, username, password);
            client.Connect();
            Alerts.LogHelper.LogInfo("Connected to SFTP server.");
        }

        public void UploadAllFilesFromLocalDirectory()
        {
            // Any exception stops the whole loop: files after the failing one are neither uploaded
            // nor moved, and remain for the next run.
            try
            {
                // get all files from localDirectory
                string[] files = System.IO.Directory.GetFiles(localDirectory);

                // upload all files to remoteDirectory
                foreach (string file in files)
                {
                    // open file
                    using (FileStream fileStream = new FileStream(file, FileMode.Open))
                    {
                        // upload file
                        string remoteFilePath = remoteDirectory + "/" + Path.GetFileName(file);
                        // The file is moved to done only after UploadFile returns, so a failed
                        // upload leaves it in place to be retried.
                        client.UploadFile(fileStream, remoteFilePath);
                        Alerts.LogHelper.LogInfo("File uploaded to " + remoteDirectory + file);
                    }

                    // move file to done folder
                    Utils.MoveFileToDoneFolder(file, localDirectory + "\\done\\");
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; the caller cannot tell that the batch stopped part
                // way.
                Alerts.LogHelper.LogError("SFTP Client: An error occurred: " + ex.Message);
            }
        }

        public void UploadFile(string file)
        {
            // The name is given without extension and ".csv" is appended, so "A1" becomes "A1.csv"
            // under localDirectory.
            try
            {
                // valore fisso aggiungere alla fine di ogni file daemon
                file += ".csv";

                string localFile = Path.Combine(localDirectory, file);
                // open file
                using (FileStream fileStream = new FileStream(localFile, FileMode.Open))
                {
                    // upload file
                    string remoteFilePath = remoteDirectory + "/" + file.Replace(localDirectory, "");
                    client.UploadFile(fileStream, remoteFilePath);
                    Alerts.LogHelper.LogInfo("File uploaded to " + remoteDirectory + file);
                }

                // move file to done folder
                Utils.MoveFileToDoneFolder(localFile, localDirectory + "\\done\\");
            }
            catch (Exception ex)
            {
                Alerts.LogHelper.LogError("SFTP Client: An error occurred: " + ex.Message);
            }
        }

        public void Disconnect()
        {
            // Dispose disconnects and releases the client; a second call does nothing.
            client.Dispose();
            Alerts.LogHelper.LogInfo("Disconnected from SFTP server.");
        }

        /// <summary>
        /// The finalizer runs on the finalizer thread and calls Disconnect only when Connect has
        /// created a client.
        /// </summary>
        ~SFTPManager()
        {
            if (client != null)
                Disconnect();
        }
    }
}
