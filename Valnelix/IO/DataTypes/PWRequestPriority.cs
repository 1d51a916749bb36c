namespace Valnelix.IO.DataTypes
{
    /// <summary>
    /// Queue priority of a request, highest first. The queues are indexed by the values from
    /// Immediately to DoNotCare; Default stands for the command's own default priority.
    /// </summary>
    public enum PWRequestPriority
    {
        Default = -1,
        Immediately = 0,
        Critical = 0,
        High = 1,
        Normal = 2,
        Medium = 2,
        Low = 3,
        DoNotCare = 4
    }
}
