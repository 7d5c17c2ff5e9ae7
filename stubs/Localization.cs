// Stand-in for the hidden string table App.Localization.Messages: placeholders only.
namespace App.Localization
{
    public static class Messages
    {
        // the empty marker: a failed licence check returns ""
        public static string StringSlot51() { return ""; }
    }
}
