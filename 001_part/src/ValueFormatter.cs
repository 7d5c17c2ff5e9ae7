/// <summary>
/// Forwards its id, value and ref state unchanged to DecryptAndValidate and returns that result.
/// </summary>
internal sealed class ValueFormatter
{
    internal static string dk(int productId, string value, ref string state)
    {
        return App.Splines.LicenseValidator.DecryptAndValidate(productId, value, ref state);
    }
}
