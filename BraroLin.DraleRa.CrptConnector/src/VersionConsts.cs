/// <summary>
/// Holds the library version string, a type label and that version parsed.
/// </summary>
internal static class VersionConsts
{
    internal const string VersionString = "2.5.1.518";
    internal const string VersionType = "Milk";
    internal static readonly System.Version CommonVersion = new System.Version(VersionString);
}
