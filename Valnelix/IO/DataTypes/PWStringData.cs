using System;

namespace Valnelix.IO.DataTypes
{
    /// <summary>
    /// A field of fixed length that is sent and parsed as plain text, not as hex.
    /// </summary>
    public class PWStringData
    {
        public int Length { get; private set; }

        public string StringValue { get; set; }

        public PWStringData(int pvLength)
        {
            Length = pvLength;
            StringValue = String.Empty;
        }

        public PWStringData(string pvValue)
        {
            StringValue = pvValue ?? String.Empty;
            Length = StringValue.Length;
        }

        public override string ToString()
        {
            return StringValue;
        }
    }
}
