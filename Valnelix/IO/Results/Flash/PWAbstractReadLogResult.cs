using System;
using System.Collections.Generic;
using System.Linq;

using Valnelix.IO;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results.Flash
{
    /// <summary>
    /// Base class for reading that flash log for the given module type. Implement the abstract ParseContent to parse that
    /// actual logged data from the entry
    /// </summary>
    /// <typeparam name="T">Type of the parsed log entry</typeparam>
    public abstract class PWAbstractReadLogResult<T> : PWReadFlashResult<T> where T : PWLogDataFlashEntry
    {
        /// <summary>
        /// Parses the logged content of the flash entry provided
        /// </summary>
        /// <param name="pvEntry">Log entry holding the timestamp and the raw logged content</param>
        /// <returns>The parsed log entry</returns>
        protected abstract T ParseContent(PWLogDataFlashEntry pvEntry);

        /// <summary>
        /// Parses the four log records contained in the flash entry, each 16 hex characters (8 bytes) long.
        /// 
        /// A record starting with 00 (Sense) holds a 32 bit timestamp followed by the logged content,
        /// any other record holds a year byte, a month byte and a 16 bit minute value followed by the logged content.
        /// 
        /// Each record is located at the flash address of the entry plus 8 times its index.
        /// </summary>
        /// <param name="pvEntry">Original entry as contained in request</param>
        internal override void ParseAndAddData(PWFlashEntry pvEntry)
        {
            var result = new List<T>();
            for (int i = 0; i < 4; i++)
            {
                // The first two hex characters of the record choose its layout; "00" is read as
                // the Sense layout with a single 32 bit timestamp.
                if (pvEntry.Data[(i * 16)] == '0' && pvEntry.Data[(i * 16) + 1] == '0')    //Sense
                {
                    var data = new object[]
                                {
                                    (UInt32)0,
                                    new PWStringData(8),
                                };
                    // Each record starts at i * 16 characters, so record 2 begins at character 32
                    // of the entry data.
                    data = PWCommandFactory.Instance.ParseData(pvEntry.Data.Substring(i * 16), data);

                    var yearMonthMinute = new PWClockInfo((UInt32)data[0]);
                    var content = ((PWStringData)data[1]).StringValue;

                    // Records are 8 bytes apart in flash, so with an entry address of 0x100 record
                    // 3 sits at 0x118; the last argument marks the Sense layout.
                    var entry = new PWLogDataFlashEntry(pvEntry.Module, (UInt32)(pvEntry.FlashAddress + i * 8), content, yearMonthMinute,true);
                    result.Add(ParseContent(entry));
                }
                else // Stealth, circle and any other.
                {
                    var data = new object[]
                                {
                                    (Byte)0,
                                    (Byte)0,
                                    (UInt16)0,
                                    new PWStringData(8),
                                };
                    data = PWCommandFactory.Instance.ParseData(pvEntry.Data.Substring(i * 16), data);

                    // Here the timestamp is built from the separate year byte, month byte and 16
                    // bit minute value.
                    var yearMonthMinute = new PWClockInfo((Byte)data[0],(Byte)data[1],(UInt16)data[2]);
                    var content = ((PWStringData)data[3]).StringValue;

                    // Same address rule as the Sense branch, with the layout flag false.
                    var entry = new PWLogDataFlashEntry(pvEntry.Module, (UInt32)(pvEntry.FlashAddress + i * 8), content, yearMonthMinute,false);
                    result.Add(ParseContent(entry));
                }
            }
            // All four parsed records are added together as one array, after every record has been
            // handled.
            AddEntry(result.ToArray());
        }
    }
}
