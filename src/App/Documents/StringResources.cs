namespace App.Documents
{
    /// <summary>
    /// Stand-in for the string table that the code reads by id; the table is not in the repository.
    /// It decodes nothing and holds no text: every id gives an empty string. Its callers in the build
    /// use it only for exception messages and one culture name (empty: the invariant culture).
    /// </summary>
    internal static class StringResources
    {
        public static string GetString(int id)
        {
            return string.Empty;
        }
    }
}
