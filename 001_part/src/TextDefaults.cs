/// <summary>
/// Holds two static strings with no initialiser, so both are null until assigned.
/// </summary>
public sealed class TextDefaults
{
        public static string PrimaryText;
        public static string SecondaryText;
}
