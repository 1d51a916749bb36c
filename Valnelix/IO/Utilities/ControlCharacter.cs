namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// Control characters of the frame header (ENQ ENQ ETX ETX).
    /// </summary>
    public static class ControlCharacter
    {
        public const char ENQ = '\x05';
        public const char ETX = '\x03';
    }
}
