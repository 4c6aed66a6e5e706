namespace MiteRia.Complementos
{
    /// <summary>
    /// Whether the employee is unionised (Nomina12_setReceptor): Yes and No2 write Sindicalizado
    /// as "Sí" or "No"; NoEspecificado leaves the attribute out.
    /// </summary>
    public enum Nomina12_pSiNoNoEspecificado
    {
        Yes,
        No2,
        NoEspecificado
    }
}
