namespace MiteRia.Utils
{
    /// <summary>
    /// Version of the Comercio Exterior 2.0 complement, fixed by its schema.
    /// </summary>
    static class Globales_v33
    {
        public const string VersionCCE20 = "2.0";
    }

    /// <summary>
    /// Version of the Nómina 1.2 complement, fixed by its schema.
    /// </summary>
    static class Literals
    {
        public const string version_nomina_12 = "1.2";
    }
}
