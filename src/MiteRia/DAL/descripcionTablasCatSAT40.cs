namespace MiteRia.DAL
{
    /// <summary>
    /// One entry of Catalogos40BdSAT_DAL's catalogue map: the table, its key column, its
    /// description column, and whether rows are filtered by iniciovig/finvig.
    /// </summary>
    class descripcionTablasCatSAT40
    {
        public string tableName;
        public string keyField;
        public string descriptionField;
        public bool checkValidity;

        public descripcionTablasCatSAT40(string pTableName, string pKeyField, string pDescriptionField, bool pCheckValidity)
        {
            tableName = pTableName;
            keyField = pKeyField;
            descriptionField = pDescriptionField;
            checkValidity = pCheckValidity;
        }
    }
}
