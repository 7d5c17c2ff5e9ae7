/*
 * Wraps FtpWebRequest calls against one server to download, upload, probe, create directories,
 * rename, delete, read text and list directories. Each public method builds a fresh request whose
 * URL is the stored host, the separator from bb.Messages.aC() and the remote path. It applies the
 * stored credentials, SSL, binary and passive mode, and takes its command string from bb.Messages.
 * The request, response and stream live in shared fields that each call overwrites, so one
 * instance serves one call at a time. Error handling differs by method: some return false or a
 * fallback array, some print and swallow the error, and others let the exception reach the caller.
 */
using System;
using System.Net;
using System.Net.Security;
using System.IO;
using ZenlaTia;

namespace App.Splines
{
    internal class FtpTransfer
    {
        /// <summary>
        /// Base address of the server; every request URL starts with it, followed by the aC()
        /// separator and the remote path exactly as the caller passes it.
        /// </summary>
        private string host;
        private string userName;
        private string password;
        /// <summary>
        /// The request, response and stream fields are reassigned by every call and only ever refer
        /// to the objects of the latest call.
        /// </summary>
        private FtpWebRequest ftpRequest;
        private FtpWebResponse ftpResponse;
        private Stream ftpStream;
        /// <summary>
        /// Bytes per read in the download and upload loops; a 5000-byte file is copied in reads of
        /// 2048, 2048 and 904 bytes, and the next read returning 0 ends the loop.
        /// </summary>
        private int bufferSize = 2048;
        /// <summary>
        /// Only stores the connection values; nothing is contacted until a method is called.
        /// </summary>
        public FtpTransfer(string hostAddress, string user, string userPassword)
        {
            host = hostAddress;
            userName = user;
            password = userPassword;
        }
        /// <summary>
        /// Copies a remote file to a local path in binary mode. Returns false when the request
        /// fails; a read failure also deletes the partly written local file.
        /// </summary>
        public bool DownloadFile(string remoteFile, string localFile)
        {
            try
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + bb.Messages.aC() + remoteFile);
                ftpRequest.Credentials = new NetworkCredential(userName, password);
                ftpRequest.EnableSsl = true;
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = bb.Messages.aK();
                // GetResponse sends the command; a failing server reply throws into the outer
                // catch and returns false before any local file is created.
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpStream = ftpResponse.GetResponseStream();
                // FileMode.Create replaces any existing local file of that name.
                FileStream localStream = new FileStream(localFile, FileMode.Create);
                byte[] buffer = new byte[bufferSize];
                // The first read happens before the loop, so an empty remote file produces an
                // empty local file without any write.
                int bytesRead = ftpStream.Read(buffer, 0, bufferSize);
                bool copied = true;
                // Only the copy loop is guarded here, so a read or write failure still reaches the
                // closing steps below instead of leaving the streams open.
                try
                {
                    while (bytesRead > 0)
                    {
                        localStream.Write(buffer, 0, bytesRead);
                        bytesRead = ftpStream.Read(buffer, 0, bufferSize);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    copied = false;
                }
                localStream.Close();
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;
                // The partly written file is deleted only after the local stream has been closed,
                // so the handle no longer holds the file.
                if (!copied) File.Delete(localFile);
                return copied;
            }
            catch (Exception) { return false; }
        }
        public bool Exists(string remoteFile)
        {
            ftpRequest = (FtpWebRequest)WebRequest.Create(host + bb.Messages.aC() + remoteFile);
            ftpRequest.Credentials = new NetworkCredential(userName, password);
            ftpRequest.EnableSsl = true;
            // ServicePointManager settings are process-wide: this callback accepts only
            // certificates with no SSL policy errors, replaces any earlier callback, and applies
            // to later requests made by any code in the process.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None;
            // Also process-wide; from here on, new connections use TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ftpRequest.UseBinary = true;
            ftpRequest.UsePassive = true;
            // KeepAlive is false so the control connection is closed after the probe, unlike the
            // other methods, which keep it open.
            ftpRequest.KeepAlive = false;
            try
            {
                // Uses the same command string as DownloadFile; existence is judged only by
                // whether the server accepts the command, and the response body is never read.
                ftpRequest.Method = bb.Messages.aK();
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
            }
            catch (WebException e)
            {
                // Only a WebException counts as "not found"; any other exception propagates to the
                // caller. The status code is read and then discarded.
                FtpWebResponse response = (FtpWebResponse)e.Response;
                _ = response.StatusCode;
                return false;
            }
            // Reaching this point means the server answered without error.
            ftpResponse.Close();
            ftpRequest = null;
            return true;
        }
        /// <summary>
        /// Exceptions from creating the request, opening either stream or the copy loop reach the
        /// caller; a copy failure does so once both streams are closed.
        /// </summary>
        public void UploadFile(string remoteFile, string localFile)
        {
            ftpRequest = (FtpWebRequest)WebRequest.Create(host + bb.Messages.aC() + remoteFile);
            ftpRequest.Credentials = new NetworkCredential(userName, password);
            ftpRequest.EnableSsl = true;
            ftpRequest.UseBinary = true;
            ftpRequest.UsePassive = true;
            ftpRequest.KeepAlive = true;
            ftpRequest.Method = bb.Messages.ak();
            // The request stream is opened before the local file, so a missing local file throws
            // from FileStream after the upload channel is already open.
            ftpStream = ftpRequest.GetRequestStream();
            // FileMode.Open requires the local file to exist.
            FileStream localStream = new FileStream(localFile, FileMode.Open);
            byte[] buffer = new byte[bufferSize];
            int bytesRead = localStream.Read(buffer, 0, bufferSize);
            // The copy error is held so both streams are closed before it is thrown again to the
            // caller.
            Exception copyError = null;
            try
            {
                while (bytesRead != 0)
                {
                    ftpStream.Write(buffer, 0, bytesRead);
                    bytesRead = localStream.Read(buffer, 0, bufferSize);
                }
            }
            catch (Exception ex) { copyError = ex; }
            localStream.Close();
            ftpStream.Close();
            ftpRequest = null;
            if (copyError != null) throw copyError;
        }
        public void CreateDirectory(string remoteDirectory)
        {
            // Any failure, including a server refusal, is printed and swallowed, so the caller
            // gets no sign of success or failure.
            try
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + bb.Messages.aC() + remoteDirectory);
                ftpRequest.Credentials = new NetworkCredential(userName, password);
                ftpRequest.EnableSsl = true;
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = bb.Messages.aL();
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpResponse.Close();
                ftpRequest = null;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
        public void RenameFile(string remoteFile, string newName)
        {
            try
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + bb.Messages.aC() + remoteFile);
                ftpRequest.Credentials = new NetworkCredential(userName, password);
                ftpRequest.EnableSsl = true;
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = bb.Messages.al();
                // The new name is sent as given, with no host or separator added.
                ftpRequest.RenameTo = newName;
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpResponse.Close();
                ftpRequest = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        public void DeleteFile(string remoteFile)
        {
            // Same pattern as CreateDirectory: failures are printed and swallowed.
            try
            {
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + bb.Messages.aC() + remoteFile);
                ftpRequest.Credentials = new NetworkCredential(userName, password);
                ftpRequest.EnableSsl = true;
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = bb.Messages.aM();
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpResponse.Close();
                ftpRequest = null;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
        public string ReadText(string remoteFile)
        {
            // Request and response failures propagate to the caller; only a failure while reading
            // the body is swallowed.
            ftpRequest = (FtpWebRequest)WebRequest.Create(host + bb.Messages.aC() + remoteFile);
            ftpRequest.Credentials = new NetworkCredential(userName, password);
            ftpRequest.EnableSsl = true;
            ftpRequest.UseBinary = true;
            ftpRequest.UsePassive = true;
            ftpRequest.KeepAlive = true;
            ftpRequest.Method = bb.Messages.am();
            ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
            ftpStream = ftpResponse.GetResponseStream();
            StreamReader reader = new StreamReader(ftpStream);
            // Stays null if ReadToEnd throws, so null means the body could not be read.
            string text = null;
            try
            {
                text = reader.ReadToEnd();
            }
            catch (Exception) { }
            reader.Close();
            ftpStream.Close();
            ftpResponse.Close();
            ftpRequest = null;
            return text;
        }
        /// <summary>
        /// Differs from ReadText only in its command string aN() and the Peek loop. ReadToEnd
        /// consumes the whole stream, so the loop body runs at most once, and an empty body returns
        /// null.
        /// </summary>
        public string ReadTextLoop(string remoteFile)
        {
            ftpRequest = (FtpWebRequest)WebRequest.Create(host + bb.Messages.aC() + remoteFile);
            ftpRequest.Credentials = new NetworkCredential(userName, password);
            ftpRequest.EnableSsl = true;
            ftpRequest.UseBinary = true;
            ftpRequest.UsePassive = true;
            ftpRequest.KeepAlive = true;
            ftpRequest.Method = bb.Messages.aN();
            ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
            ftpStream = ftpResponse.GetResponseStream();
            StreamReader reader = new StreamReader(ftpStream);
            string text = null;
            try
            {
                while (reader.Peek() != -1)
                {
                    text = reader.ReadToEnd();
                }
            }
            catch (Exception) { }
            reader.Close();
            ftpStream.Close();
            ftpResponse.Close();
            ftpRequest = null;
            return text;
        }
        public string[] ListFileNames(string remoteDirectory)
        {
            try
            {
                // Every exception from the request is printed, and the method then falls through
                // to the fallback array.
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + bb.Messages.aC() + remoteDirectory);
                ftpRequest.Credentials = new NetworkCredential(userName, password);
                ftpRequest.EnableSsl = true;
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = bb.Messages.an();
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpStream = ftpResponse.GetResponseStream();
                StreamReader reader = new StreamReader(ftpStream);
                string listing = null;
                try
                {
                    while (reader.Peek() != -1)
                    {
                        // Appending to a null string treats it as empty, so the first line is
                        // added cleanly and every line is followed by the aO() marker.
                        listing += reader.ReadLine() + bb.Messages.aO();
                    }
                }
                catch (Exception readError)
                {
                    Console.WriteLine(readError.ToString());
                }
                reader.Close();
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;
                try
                {
                    // Splits on every character of the marker, not on the marker as a whole.
                    // Because each line ends with the marker, the last element is empty, and a
                    // multi-character marker also yields empty elements between lines. If no line
                    // was read, listing is null and the call throws into the catch below.
                    return listing.Split(bb.Messages.aO().ToCharArray());
                }
                catch (Exception splitError)
                {
                    Console.WriteLine(splitError.ToString());
                }
            }
            catch (Exception requestError)
            {
                Console.WriteLine(requestError.ToString());
            }
            // One-element fallback holding the z() marker, returned after any printed failure.
            string[] result = { bb.Messages.z() };
            return result;
        }
        public string[] ListDirectoryDetails(string remoteDirectory)
        {
            try
            {
                // Same flow as ListFileNames, but uses the ao() command string; it also returns
                // the same fallback array on failure.
                ftpRequest = (FtpWebRequest)WebRequest.Create(host + bb.Messages.aC() + remoteDirectory);
                ftpRequest.Credentials = new NetworkCredential(userName, password);
                ftpRequest.EnableSsl = true;
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = true;
                ftpRequest.Method = bb.Messages.ao();
                ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
                ftpStream = ftpResponse.GetResponseStream();
                StreamReader reader = new StreamReader(ftpStream);
                string listing = null;
                try
                {
                    while (reader.Peek() != -1)
                    {
                        listing += reader.ReadLine() + bb.Messages.aO();
                    }
                }
                catch (Exception readError)
                {
                    Console.WriteLine(readError.ToString());
                }
                reader.Close();
                ftpStream.Close();
                ftpResponse.Close();
                ftpRequest = null;
                try
                {
                    return listing.Split(bb.Messages.aO().ToCharArray());
                }
                catch (Exception splitError)
                {
                    Console.WriteLine(splitError.ToString());
                }
            }
            catch (Exception requestError)
            {
                Console.WriteLine(requestError.ToString());
            }
            string[] result = { bb.Messages.z() };
            return result;
        }
    }
}
