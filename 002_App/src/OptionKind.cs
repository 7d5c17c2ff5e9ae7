/// <summary>
/// Lists thirteen options, Option0 through Option12, with default values 0 through 12.
/// </summary>
public enum OptionKind
{
    Option0,
    Option1,
    Option2,
    Option3,
    Option4,
    Option5,
    Option6,
    Option7,
    Option8,
    Option9,
    Option10,
    Option11,
    Option12
}
