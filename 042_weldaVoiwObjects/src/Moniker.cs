namespace weldaVo.iwObjects
{
    /// <summary>
    /// An object's moniker as the filing locations name it ("DB1!12"): the library is the part
    /// before the '!'.
    /// </summary>
    public class Moniker
    {
        private Moniker(string database)
        {
            Database = database;
        }

        public string Database { get; }

        /// <summary>False when the text names no library.</summary>
        public static bool TryParse(string sMoniker, out Moniker moniker)
        {
            string database = WIDManager.DatabaseOf(sMoniker);
            moniker = database == null ? null : new Moniker(database);
            return moniker != null;
        }
    }
}
