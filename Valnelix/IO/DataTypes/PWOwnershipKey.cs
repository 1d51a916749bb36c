namespace Valnelix.IO.DataTypes
{
    /// <summary>
    /// Key used to claim a network coordinator: the public key of a new coordinator or the
    /// existing key of an owned one.
    /// </summary>
    public enum PWOwnershipKey
    {
        Public = 0,
        Existing = 1
    }
}
