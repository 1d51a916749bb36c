/*
 * Request queue worker that holds at most one real-time and one normal command at a time,
 * refilling each empty slot from its own queue.
 */
using System.Collections.Generic;
using System.Threading;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;

namespace Valnelix.IO.Queue
{
    class PWRequestQueueV1_0 : PWRequestQueue
    {
        internal PWRequestQueueV1_0(PWNetworkInterface pvNetworkInterface)
            : base(pvNetworkInterface)
        { }

        /// <summary>
        /// Keeps the worker running while a command is held or either queue has items.
        /// </summary>
        protected override bool Condition()
        {
            return ( this._NormalCommand != null || this.DefaultHasItems() ||
                       this._RealTimeCommand != null || this.RealTimeHasItems() );
        }

        public override void Stop()
        {
            base.Stop();
        }

        protected override void WorkerMethod()
        {
            if (this._RealTimeCommand == null && this.RealTimeHasItems() )
            {
                this._RealTimeCommand = this.DequeueRealTime();
            }
            if (this._NormalCommand == null && this.DefaultHasItems() )
            {
                this._NormalCommand = this.DequeueNormal();
            }

            // A real-time command that is no longer Unsent runs before the normal command. When
            // ProcessNextPart returns false, the slot is cleared for the next command. If neither
            // command qualifies, the worker sleeps 50 ms before the next pass.
            if (this._RealTimeCommand != null && this._RealTimeCommand.RequestProtocol.CommandState !=  PWCommandState.Unsent)
            {
                this._RealTimeCommand = this._RealTimeCommand.RequestProtocol.ProcessNextPart() ? this._RealTimeCommand : null;
            }
            else
            {
                if (this._NormalCommand != null && this._NormalCommand.RequestProtocol.CommandState != PWCommandState.Unsent)
                {
                    this._NormalCommand = this._NormalCommand.RequestProtocol.ProcessNextPart() ? this._NormalCommand : null;
                }
                else
                {
                    Thread.Sleep(50);
                }
            }

        }
    }
}
