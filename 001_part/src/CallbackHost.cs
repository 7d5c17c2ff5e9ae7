/// <summary>
/// Only declares a nested delegate type that takes one int and returns nothing.
/// </summary>
public sealed class CallbackHost
{
        public delegate void ProgressCallback(int value);
}
