using System;

using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;
using Valnelix.IO.DataTypes;

namespace NorlaVan
{
    /// <summary>
    /// One record read from a module's flash log. Subclasses fill in the timestamp and error flag
    /// from their own entry type.
    /// </summary>
    abstract class LogEntry
    {
        public uint address;
        public uint blocknr;
        public DateTime timestamp;
        public bool suspicious = false;

        public abstract string Text
        {
            get;
        }

        public LogEntry(PWFlashEntry entry)
        {
            address = entry.FlashAddress;
            // Each block spans 32 bytes from address 278528. For example, 278528 + 64 gives block
            // 2.
            blocknr = (address - 278528) >> 5;
            // Stays DateTime.MinValue until a subclass sets the entry's own time.
            timestamp = DateTime.MinValue;
        }
    }

    class LogPowerEntry : LogEntry
    {
        public long pulses;
        public LogPowerEntry(PWCircleLogDataFlashEntry entry)
            : base(entry)
        {
            timestamp = entry.YearMonthMinute.Value;
            suspicious = entry.SuspectedError;
            pulses = entry.RawPulses;
        }

        public override string Text
        {
            get
            {
                return string.Format("{0}", pulses);
            }
        }
    }

    class LogSenseEntry : LogEntry
    {
        public double temperature;
        public double humidity;

        public LogSenseEntry(PWSenseLogDataFlashEntry entry)
            : base(entry)
        {
            timestamp = entry.YearMonthMinute.Value;
            suspicious = entry.SuspectedError;
            temperature = entry.Temperature;
            humidity = entry.Humidity;
        }

        public override string Text
        {
            get
            {
                // Renders, for example, 21.5 and 48 as "21.5°  48%".
                return string.Format("{0:0.0}°  {1:0}%", temperature, humidity);
            }
        }
    }

    class LogScanEntry : LogEntry
    {
        public string action;
        public int lightlevel;

        public LogScanEntry(PWScanLogDataFlashEntry entry)
            : base(entry)
        {
            timestamp = entry.YearMonthMinute.Value;
            suspicious = entry.SuspectedError;
            action = entry.LoggedAction.ToString();
            lightlevel = entry.LightLevel;
        }

        public override string Text
        {
            get
            {
                return string.Format("{0}  ({1})", action, lightlevel);
            }
        }
    }
}
