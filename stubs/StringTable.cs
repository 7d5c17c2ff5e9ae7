// Stand-in for the hidden string table StringTable: placeholders only, never the hidden text.
public static class StringTable
{
    public static string kd(int id)
    {
        switch (id)
        {
            case -1942467019: return "-"; // hardware-id group separator
            default: return "<kd" + id + ">";
        }
    }
}
