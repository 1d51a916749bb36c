using System;

namespace Valnelix.IO.Results
{
    /// <summary>
    /// Base of every command result; Moment is when the result was made.
    /// </summary>
    public abstract class PWCommandResult : PWToStringObject
    {
        public DateTime Moment { get; internal set; }

        protected PWCommandResult()
        {
            Moment = DateTime.Now;
        }
    }
}
