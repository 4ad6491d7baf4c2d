namespace Weather.General
{
    /// <summary>
    /// The app's helpers reach their one instance through this name; it is the library's
    /// singleton, so both names give the same instance of T.
    /// </summary>
    public class SingletonBase<T> : WeatherPortableLibrary.General.SingletonBase<T> where T : class
    {
    }

    /// <summary>
    /// Named only by a using static directive; it has no members.
    /// </summary>
    public static class JsonResultHandler
    {
    }
}
