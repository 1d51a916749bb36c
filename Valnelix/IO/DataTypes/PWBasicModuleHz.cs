namespace Valnelix.IO.DataTypes
{
    /// <summary>
    /// Mains frequency a module reports.
    /// </summary>
    public enum PWBasicModuleHz
    {
        Unknown = 0,
        Hz50 = 50,
        Hz60 = 60
    }
}
