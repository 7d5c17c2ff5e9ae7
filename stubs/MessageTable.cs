// Stand-in for the hidden string table MessageTable: placeholders only, never the hidden text.
using System.Net;

public static class MessageTable
{
    public static string Get(int key)
    {
        switch (key)
        {
            case -265480186: return "/"; // URL separator
            case -265470684: return "\r\n"; // listing line separator
            case -265470835: return WebRequestMethods.Ftp.DownloadFile;
            case -265470830: return WebRequestMethods.Ftp.UploadFile;
            case -265470745: return WebRequestMethods.Ftp.MakeDirectory;
            case -265470740: return WebRequestMethods.Ftp.Rename;
            case -265470721: return WebRequestMethods.Ftp.DeleteFile;
            case -265470779: return WebRequestMethods.Ftp.DownloadFile;
            case -265470774: return WebRequestMethods.Ftp.DownloadFile;
            case -265470753: return WebRequestMethods.Ftp.ListDirectory;
            case -265470676: return WebRequestMethods.Ftp.ListDirectoryDetails;
            case -265470277:
            case -265480121: return "<" + key + "> {0}"; // format with {0} only
            default: return "<" + key + ">";
        }
    }

    // The same table under a second name.
    public static string vu(int key)
    {
        return Get(key);
    }
}
