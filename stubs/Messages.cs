// Stand-in for the hidden string table bb.Messages (and the plain Messages, the same table: the
// parts import it with a global using). Placeholders only, never the hidden text; each value has
// only the form its callers need so that the code runs and a licence check refuses.
using System.Net;

namespace bb
{
    public static class Messages
    {
        // FTP host, on this machine
        public static string aA() { return "ftp://127.0.0.1"; }
        public static string aa() { return "<aa>"; }
        public static string aB() { return "<aB>"; }
        public static string ab() { return "<ab>"; }
        // URL separator
        public static string aC() { return "/"; }
        public static string ac() { return "<ac>"; }
        public static string aD() { return "<aD>"; }
        // format with {0} only
        public static string ad() { return "<ad> {0}"; }
        // registry key name, starts with a hive
        public static string af() { return @"HKEY_CURRENT_USER\Software\placeholder-af"; }
        public static string aG() { return "<aG>"; }
        public static string ag() { return "<ag>"; }
        public static string aH() { return "<aH>"; }
        public static string ah() { return "<ah>"; }
        // registry subkey relative to HKEY_CURRENT_USER
        public static string aI() { return @"Software\placeholder-aI"; }
        public static string ai() { return "<ai>"; }
        // format: product id, days left
        public static string aJ() { return "<aJ> {0} {1}"; }
        public static string aj() { return "<aj>"; }
        // FTP method
        public static string aK() { return WebRequestMethods.Ftp.DownloadFile; }
        // FTP method
        public static string ak() { return WebRequestMethods.Ftp.UploadFile; }
        // FTP method
        public static string aL() { return WebRequestMethods.Ftp.MakeDirectory; }
        // FTP method
        public static string al() { return WebRequestMethods.Ftp.Rename; }
        // FTP method
        public static string aM() { return WebRequestMethods.Ftp.DeleteFile; }
        // FTP method
        public static string am() { return WebRequestMethods.Ftp.DownloadFile; }
        // FTP method
        public static string aN() { return WebRequestMethods.Ftp.DownloadFile; }
        // FTP method
        public static string an() { return WebRequestMethods.Ftp.ListDirectory; }
        // listing line separator
        public static string aO() { return "\r\n"; }
        // FTP method
        public static string ao() { return WebRequestMethods.Ftp.ListDirectoryDetails; }
        public static string aP() { return "<aP>"; }
        public static string ap() { return "<ap>"; }
        public static string aQ() { return "<aQ>"; }
        // hardware-id group separator
        public static string aq() { return "-"; }
        public static string ar() { return "<ar>"; }
        // format with {0} only
        public static string ArithmeticErrorFormat() { return "<ArithmeticErrorFormat> {0}"; }
        public static string @as() { return "<as>"; }
        public static string aS() { return "<aS>"; }
        public static string aT() { return "<aT>"; }
        public static string at() { return "<at>"; }
        public static string aU() { return "<aU>"; }
        public static string aV() { return "<aV>"; }
        public static string av() { return "<av>"; }
        public static string aW() { return "<aW>"; }
        public static string aw() { return "<aw>"; }
        public static string aX() { return "<aX>"; }
        // format with {0} only
        public static string BB() { return "<BB> {0}"; }
        // format with {0} only
        public static string CalculationError() { return "<CalculationError> {0}"; }
        // the empty marker
        public static string Empty() { return ""; }
        // the empty marker
        public static string EmptyCode() { return ""; }
        // format with {0} only
        public static string ErrorFormat() { return "<ErrorFormat> {0}"; }
        // format with {0} only
        public static string ErrorText() { return "<ErrorText> {0}"; }
        public static string FitnessNotSingle() { return "<FitnessNotSingle>"; }
        public static string GenerationPrefix() { return "<GenerationPrefix>"; }
        // key prefix: holds a non-ASCII character, which decrypted ASCII text never starts with
        public static string H() { return "<\u00A7H>"; }
        // licence text returned on a match: kept empty, so no string passes
        public static string h() { return ""; }
        // TripleDES key: 24 ASCII characters, three different thirds
        public static string I() { return "<I-key1><I-key2><I-key4>"; }
        // key prefix: holds a non-ASCII character, which decrypted ASCII text never starts with
        public static string i() { return "<\u00A7i>"; }
        public static string InvalidMode() { return "<InvalidMode>"; }
        public static string InvalidOption() { return "<InvalidOption>"; }
        // key prefix: holds a non-ASCII character, which decrypted ASCII text never starts with
        public static string J() { return "<\u00A7J>"; }
        // licence text returned on a match: kept empty, so no string passes
        public static string j() { return ""; }
        // TripleDES key: 24 ASCII characters, three different thirds
        public static string K() { return "<K-key1><K-key2><K-key4>"; }
        // key prefix: holds a non-ASCII character, which decrypted ASCII text never starts with
        public static string k() { return "<\u00A7k>"; }
        // key prefix: holds a non-ASCII character, which decrypted ASCII text never starts with
        public static string L() { return "<\u00A7L>"; }
        // licence text returned on a match: kept empty, so no string passes
        public static string l() { return ""; }
        // TripleDES key: 24 ASCII characters, three different thirds
        public static string M() { return "<M-key1><M-key2><M-key4>"; }
        // key prefix: holds a non-ASCII character, which decrypted ASCII text never starts with
        public static string m() { return "<\u00A7m>"; }
        public static string MissingCoeffError() { return "<MissingCoeffError>"; }
        public static string MissingCoeffInGradeError() { return "<MissingCoeffInGradeError>"; }
        public static string MissingGradeError() { return "<MissingGradeError>"; }
        // key prefix: holds a non-ASCII character, which decrypted ASCII text never starts with
        public static string N() { return "<\u00A7N>"; }
        // licence text returned on a match: kept empty, so no string passes
        public static string n() { return ""; }
        // TripleDES key: 24 ASCII characters, three different thirds
        public static string O() { return "<O-key1><O-key2><O-key4>"; }
        // key prefix: holds a non-ASCII character, which decrypted ASCII text never starts with
        public static string o() { return "<\u00A7o>"; }
        public static string ObjectiveNotSingle() { return "<ObjectiveNotSingle>"; }
        // key prefix: holds a non-ASCII character, which decrypted ASCII text never starts with
        public static string P() { return "<\u00A7P>"; }
        // licence text returned on a match: kept empty, so no string passes
        public static string p() { return ""; }
        public static string PolyRootError() { return "<PolyRootError>"; }
        // TripleDES key: 24 ASCII characters, three different thirds
        public static string Q() { return "<Q-key1><Q-key2><Q-key4>"; }
        // key prefix: holds a non-ASCII character, which decrypted ASCII text never starts with
        public static string q() { return "<\u00A7q>"; }
        // key prefix: holds a non-ASCII character, which decrypted ASCII text never starts with
        public static string R() { return "<\u00A7R>"; }
        // licence text returned on a match: kept empty, so no string passes
        public static string r() { return ""; }
        // TripleDES key: 24 ASCII characters, three different thirds
        public static string S() { return "<S-key1><S-key2><S-key4>"; }
        // key prefix: holds a non-ASCII character, which decrypted ASCII text never starts with
        public static string s() { return "<\u00A7s>"; }
        public static string Separator() { return "<Separator>"; }
        // key prefix: holds a non-ASCII character, which decrypted ASCII text never starts with
        public static string T() { return "<\u00A7T>"; }
        // licence text returned on a match: kept empty, so no string passes
        public static string t() { return ""; }
        public static string TooManyIterationsError() { return "<TooManyIterationsError>"; }
        // TripleDES key: 24 ASCII characters, three different thirds
        public static string U() { return "<U-key1><U-key2><U-key4>"; }
        // key prefix: holds a non-ASCII character, which decrypted ASCII text never starts with
        public static string u() { return "<\u00A7u>"; }
        public static string UnknownCompareMode() { return "<UnknownCompareMode>"; }
        public static string UnknownDominanceMode() { return "<UnknownDominanceMode>"; }
        public static string UnknownInitKind() { return "<UnknownInitKind>"; }
        public static string UnknownReplacementKind() { return "<UnknownReplacementKind>"; }
        // licence text returned on a match: kept empty, so no string passes
        public static string V() { return ""; }
        // TripleDES key: 24 ASCII characters, three different thirds
        public static string v() { return "<v-key1><v-key2><v-key4>"; }
        // key prefix: holds a non-ASCII character, which decrypted ASCII text never starts with
        public static string W() { return "<\u00A7W>"; }
        // licence text returned on a match: kept empty, so no string passes
        public static string w() { return ""; }
        // TripleDES key: 24 ASCII characters, three different thirds
        public static string X() { return "<X-key1><X-key2><X-key4>"; }
        // key prefix: holds a non-ASCII character, which decrypted ASCII text never starts with
        public static string x() { return "<\u00A7x>"; }
        // TripleDES IV: 8 ASCII characters
        public static string y() { return "<iv-y-0>"; }
        public static string Z() { return "<Z>"; }
        // the empty marker: a failed licence check returns ""
        public static string z() { return ""; }
    }
}
