/// <summary>
/// An empty sealed class that declares no fields or members.
/// </summary>
public sealed class FlagStore
{
}
