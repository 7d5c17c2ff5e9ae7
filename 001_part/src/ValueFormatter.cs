/// <summary>
/// Title and Description pass their values through ValueFormatter.dk.
/// </summary>
internal sealed class ValueFormatter
{
}
