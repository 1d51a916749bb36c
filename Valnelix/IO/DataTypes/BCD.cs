/*
 * Holds a value as a text string. The byte constructor formats its value with at least two decimal
 * digits, so 7 becomes "07" and 123 stays "123".
 */
using System;

namespace Valnelix.IO.DataTypes
{
    internal class BCD
    {
        public BCD(byte pvValue)
        {
            SetData(String.Format("{0:00}", pvValue));
        }

        public BCD()
        {
        }

        public String Data { get; private set; }

        public void SetData(String pvData)
        {
            // Null or empty input is stored as an empty string; only the parameterless constructor
            // leaves Data null.
            if (pvData == null || pvData.Length == 0)
            {
                Data = "";
                return;
            }
            Data = pvData;
        }
    }
}
