/*
 * Wraps FtpWebRequest to move files and text between the local machine and an FTP server over TLS,
 * in passive binary mode. Each public method builds a fresh request from the stored server
 * address, the credentials and a remote path. It then sends one FTP command whose method name
 * comes from MessageTable, and closes the request and any streams. The request, response and data
 * stream live in shared fields that each call overwrites, so calls on one instance must not
 * overlap. Failure handling differs by method: some return a fallback value, some print to the
 * console or show a message box, and some let the exception reach the caller.
 */
using System;
using System.Net;
using System.IO;
using System.Windows.Forms;

internal sealed class FtpClient
{
    private string ftpServerIP;
    private string ftpUserName;
    private string ftpPassword;
    /// <summary>
    /// Every method shares and reassigns these three fields. reqFTP is set back to null at the end
    /// of a method's normal path, while response and ftpStream keep pointing at objects that are
    /// already closed.
    /// </summary>
    private FtpWebRequest reqFTP;
    private FtpWebResponse response;
    private Stream ftpStream;
    /// <summary>
    /// Chunk size in bytes for the copy loops in Download and Upload. Each Read asks for at most
    /// this many, so a 5000-byte file can take reads of 2048, 2048 and 904 bytes, then a final read
    /// of 0.
    /// </summary>
    private int bufferSize = 2048;

    /// <summary>
    /// Only stores the connection data. Nothing contacts the server until a method runs, so wrong
    /// credentials show up on the first request.
    /// </summary>
    public FtpClient(string ftpServerIP, string ftpUserName, string ftpPassword) {
        this.ftpServerIP = ftpServerIP;
        this.ftpUserName = ftpUserName;
        this.ftpPassword = ftpPassword;
    }

    public void Download(string remoteFile, string localFile) {
        try
        {
            // The URI is the server address, then a separator from MessageTable, then the remote
            // path. WebRequest.Create returns an FtpWebRequest only for an ftp scheme, so
            // ftpServerIP must start with one; otherwise the cast throws, and here that ends in
            // the message box below.
            this.reqFTP = (FtpWebRequest) WebRequest.Create(this.ftpServerIP + MessageTable.Get(-265480186) + remoteFile);
            this.reqFTP.Credentials = new NetworkCredential(this.ftpUserName, this.ftpPassword);
            // Sets explicit TLS on the control and data connections, binary transfer, passive data
            // connections and a reused control connection. Every method applies the same four
            // settings.
            this.reqFTP.EnableSsl = true;
            this.reqFTP.UseBinary = true;
            this.reqFTP.UsePassive = true;
            this.reqFTP.KeepAlive = true;
            this.reqFTP.Method = MessageTable.Get(-265470835);
            // GetResponse sends the command, and a negative FTP reply surfaces as a WebException.
            this.response = (FtpWebResponse) this.reqFTP.GetResponse();
            this.ftpStream = this.response.GetResponseStream();
            // An existing local file is overwritten as soon as the server has answered, before any
            // byte is copied.
            FileStream stream = new FileStream(localFile, FileMode.Create);
            byte[] buffer = new byte[this.bufferSize];
            // Read returns 0 only at the end of the stream. The loop therefore reads once before
            // it starts and stops on the first 0.
            int count = this.ftpStream.Read(buffer, 0, this.bufferSize);
            Exception copyError = null;
            try
            {
                while (count > 0)
                {
                    stream.Write(buffer, 0, count);
                    count = this.ftpStream.Read(buffer, 0, this.bufferSize);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
                copyError = exception;
            }
            // The streams and the response are closed whether or not the copy failed, and before
            // the error is rethrown.
            stream.Close();
            this.ftpStream.Close();
            this.response.Close();
            this.reqFTP = null;
            if (copyError != null)
            {
                // A failure mid-copy leaves no truncated file, and is reported like the others.
                File.Delete(localFile);
                throw copyError;
            }
        }
        catch (Exception exception2)
        {
            // Any other failure, including creating the request or the local file, or a failure
            // mid-copy, ends in a message box instead of reaching the caller.
            MessageBox.Show(exception2.ToString());
        }
    }

    /// <summary>
    /// Returns true when the server answers the command for this path normally, and false on a
    /// WebException. Any other exception reaches the caller, such as a malformed URI from
    /// WebRequest.Create, which sits outside the try.
    /// </summary>
    public bool Exists(string sourceFilename) {
        this.reqFTP = (FtpWebRequest) WebRequest.Create(this.ftpServerIP + MessageTable.Get(-265480186) + sourceFilename);
        this.reqFTP.Credentials = new NetworkCredential(this.ftpUserName, this.ftpPassword);
        this.reqFTP.EnableSsl = true;
        this.reqFTP.UseBinary = true;
        this.reqFTP.UsePassive = true;
        this.reqFTP.KeepAlive = true;
        try
        {
            this.reqFTP.Method = MessageTable.Get(-265470835);
            this.response = (FtpWebResponse) this.reqFTP.GetResponse();
        }
        catch (WebException)
        {
            return false;
        }
        this.response.Close();
        this.reqFTP = null;
        return true;
    }

    /// <summary>
    /// Streams localFile to the server through the request stream. Creating the request,
    /// GetRequestStream and opening the local file are outside any try, so their exceptions reach
    /// the caller. Only errors inside the copy loop end in a message box, and both streams are
    /// still closed afterwards. GetResponse is never called, so the server's final reply is not
    /// read here.
    /// </summary>
    public void Upload(string remoteFile, string localFile) {
        this.reqFTP = (FtpWebRequest) WebRequest.Create(this.ftpServerIP + MessageTable.Get(-265480186) + remoteFile);
        this.reqFTP.Credentials = new NetworkCredential(this.ftpUserName, this.ftpPassword);
        this.reqFTP.EnableSsl = true;
        this.reqFTP.UseBinary = true;
        this.reqFTP.UsePassive = true;
        this.reqFTP.KeepAlive = true;
        this.reqFTP.Method = MessageTable.Get(-265470830);
        this.ftpStream = this.reqFTP.GetRequestStream();
        // FileMode.Open requires localFile to exist already.
        FileStream stream = new FileStream(localFile, FileMode.Open);
        byte[] buffer = new byte[this.bufferSize];
        int count = stream.Read(buffer, 0, this.bufferSize);
        try
        {
            // Read returns 0 at the end of the file, so a zero-length local file sends no bytes.
            while (count != 0)
            {
                this.ftpStream.Write(buffer, 0, count);
                count = stream.Read(buffer, 0, this.bufferSize);
            }
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message);
        }
        stream.Close();
        this.ftpStream.Close();
        this.reqFTP = null;
    }

    /// <summary>
    /// Any error is only written to the console and nothing is returned, so the caller cannot tell
    /// success from failure.
    /// </summary>
    public void MakeDirectory(string remoteDirectory) {
        try
        {
            this.reqFTP = (FtpWebRequest) WebRequest.Create(this.ftpServerIP + MessageTable.Get(-265480186) + remoteDirectory);
            this.reqFTP.Credentials = new NetworkCredential(this.ftpUserName, this.ftpPassword);
            this.reqFTP.EnableSsl = true;
            this.reqFTP.UseBinary = true;
            this.reqFTP.UsePassive = true;
            this.reqFTP.KeepAlive = true;
            this.reqFTP.Method = MessageTable.Get(-265470745);
            this.response = (FtpWebResponse) this.reqFTP.GetResponse();
            this.response.Close();
            this.reqFTP = null;
        }
        catch (Exception exception)
        {
            Console.WriteLine(exception.ToString());
        }
    }

    /// <summary>
    /// Handles errors like MakeDirectory: any failure, including a server error for a missing
    /// source file, is printed and swallowed.
    /// </summary>
    public void Rename(string remoteFile, string newName) {
        try
        {
            this.reqFTP = (FtpWebRequest) WebRequest.Create(this.ftpServerIP + MessageTable.Get(-265480186) + remoteFile);
            this.reqFTP.Credentials = new NetworkCredential(this.ftpUserName, this.ftpPassword);
            this.reqFTP.EnableSsl = true;
            this.reqFTP.UseBinary = true;
            this.reqFTP.UsePassive = true;
            this.reqFTP.KeepAlive = true;
            this.reqFTP.Method = MessageTable.Get(-265470740);
            // RenameTo carries the new name, while remoteFile is the current one.
            this.reqFTP.RenameTo = newName;
            this.response = (FtpWebResponse) this.reqFTP.GetResponse();
            this.response.Close();
            this.reqFTP = null;
        }
        catch (Exception exception)
        {
            Console.WriteLine(exception.ToString());
        }
    }

    /// <summary>
    /// Handles errors like MakeDirectory: a failed delete is printed to the console and otherwise
    /// ignored.
    /// </summary>
    public void DeleteFile(string remoteFile) {
        try
        {
            this.reqFTP = (FtpWebRequest) WebRequest.Create(this.ftpServerIP + MessageTable.Get(-265480186) + remoteFile);
            this.reqFTP.Credentials = new NetworkCredential(this.ftpUserName, this.ftpPassword);
            this.reqFTP.EnableSsl = true;
            this.reqFTP.UseBinary = true;
            this.reqFTP.UsePassive = true;
            this.reqFTP.KeepAlive = true;
            this.reqFTP.Method = MessageTable.Get(-265470721);
            this.response = (FtpWebResponse) this.reqFTP.GetResponse();
            this.response.Close();
            this.reqFTP = null;
        }
        catch (Exception exception)
        {
            Console.WriteLine(exception.ToString());
        }
    }

    /// <summary>
    /// Returns the whole remote file as one string. StreamReader(Stream) decodes as UTF-8 unless a
    /// byte-order mark says otherwise. Errors from building the request or from GetResponse reach
    /// the caller, while a failure during reading shows a message box and returns null.
    /// </summary>
    public string ReadContent(string remoteFile) {
        this.reqFTP = (FtpWebRequest) WebRequest.Create(this.ftpServerIP + MessageTable.Get(-265480186) + remoteFile);
        this.reqFTP.Credentials = new NetworkCredential(this.ftpUserName, this.ftpPassword);
        this.reqFTP.EnableSsl = true;
        this.reqFTP.UseBinary = true;
        this.reqFTP.UsePassive = true;
        this.reqFTP.KeepAlive = true;
        this.reqFTP.Method = MessageTable.Get(-265470779);
        this.response = (FtpWebResponse) this.reqFTP.GetResponse();
        this.ftpStream = this.response.GetResponseStream();
        StreamReader reader = new StreamReader(this.ftpStream);
        string str = null;
        try
        {
            str = reader.ReadToEnd();
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message);
        }
        reader.Close();
        this.ftpStream.Close();
        this.response.Close();
        this.reqFTP = null;
        return str;
    }

    /// <summary>
    /// Works like ReadContent but sends a different MessageTable method. Peek returns −1 on an
    /// empty stream, so an empty response yields null rather than an empty string. Otherwise the
    /// first ReadToEnd consumes everything and the loop body runs once.
    /// </summary>
    public string ReadContentLoop(string remoteFile) {
        this.reqFTP = (FtpWebRequest) WebRequest.Create(this.ftpServerIP + MessageTable.Get(-265480186) + remoteFile);
        this.reqFTP.Credentials = new NetworkCredential(this.ftpUserName, this.ftpPassword);
        this.reqFTP.EnableSsl = true;
        this.reqFTP.UseBinary = true;
        this.reqFTP.UsePassive = true;
        this.reqFTP.KeepAlive = true;
        this.reqFTP.Method = MessageTable.Get(-265470774);
        this.response = (FtpWebResponse) this.reqFTP.GetResponse();
        this.ftpStream = this.response.GetResponseStream();
        StreamReader reader = new StreamReader(this.ftpStream);
        string str = null;
        try
        {
            while (reader.Peek() != -1)
            {
                str = reader.ReadToEnd();
            }
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message);
        }
        reader.Close();
        this.ftpStream.Close();
        this.response.Close();
        this.reqFTP = null;
        return str;
    }

    /// <summary>
    /// Returns one entry per line of the server's listing. Each line gets a MessageTable separator
    /// appended, and the text is then split on every character of that separator, so the array ends
    /// with an empty entry; with a one-character separator, lines a and b give a, b and an empty
    /// entry. An empty listing leaves line null, so Split throws a NullReferenceException. The
    /// method then falls through to the one-element array holding an empty string, as it does for
    /// any other failure.
    /// </summary>
    public string[] ListDirectory(string remoteDirectory) {

        try
        {
            this.reqFTP = (FtpWebRequest) WebRequest.Create(this.ftpServerIP + MessageTable.Get(-265480186) + remoteDirectory);
            this.reqFTP.Credentials = new NetworkCredential(this.ftpUserName, this.ftpPassword);
            this.reqFTP.EnableSsl = true;
            this.reqFTP.UseBinary = true;
            this.reqFTP.UsePassive = true;
            this.reqFTP.KeepAlive = true;
            this.reqFTP.Method = MessageTable.Get(-265470753);
            this.response = (FtpWebResponse) this.reqFTP.GetResponse();
            this.ftpStream = this.response.GetResponseStream();
            StreamReader reader = new StreamReader(this.ftpStream);
            string line = null;
            try
            {
                while (reader.Peek() != -1)
                {
                    // line starts as null, and string concatenation treats null as empty, so the
                    // first append yields just the first line and its separator.
                    line += reader.ReadLine() + MessageTable.Get(-265470684);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
            }
            reader.Close();
            this.ftpStream.Close();
            this.response.Close();
            this.reqFTP = null;
            try
            {
                return line.Split(MessageTable.Get(-265470684).ToCharArray());
            }
            catch (Exception exception2)
            {
                Console.WriteLine(exception2.ToString());
            }
        }
        catch (Exception exception3)
        {
            Console.WriteLine(exception3.ToString());
        }
        return new string[] { string.Empty };
    }

    /// <summary>
    /// Follows the same steps as ListDirectory with a different method name from MessageTable, so
    /// it has the same trailing empty entry and the same fallback array.
    /// </summary>
    public string[] ListDirectoryDetails(string remoteDirectory) {
        try
        {
            this.reqFTP = (FtpWebRequest) WebRequest.Create(this.ftpServerIP + MessageTable.Get(-265480186) + remoteDirectory);
            this.reqFTP.Credentials = new NetworkCredential(this.ftpUserName, this.ftpPassword);
            this.reqFTP.EnableSsl = true;
            this.reqFTP.UseBinary = true;
            this.reqFTP.UsePassive = true;
            this.reqFTP.KeepAlive = true;
            this.reqFTP.Method = MessageTable.Get(-265470676);
            this.response = (FtpWebResponse) this.reqFTP.GetResponse();
            this.ftpStream = this.response.GetResponseStream();
            StreamReader reader = new StreamReader(this.ftpStream);
            string line = null;
            try
            {
                while (reader.Peek() != -1)
                {
                    line += reader.ReadLine() + MessageTable.Get(-265470684);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
            }
            reader.Close();
            this.ftpStream.Close();
            this.response.Close();
            this.reqFTP = null;
            try
            {
                return line.Split(MessageTable.Get(-265470684).ToCharArray());
            }
            catch (Exception exception2)
            {
                Console.WriteLine(exception2.ToString());
            }
        }
        catch (Exception exception3)
        {
            Console.WriteLine(exception3.ToString());
        }
        return new string[] { string.Empty };
    }
}
