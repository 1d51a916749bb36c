using System.Collections.Generic;
using System.Threading;

using Valnelix.Dal;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;

namespace Valnelix.Core.Commands
{
    /// <summary>
    /// A request sent to a module through the IO stack, waited for by the thread that sent it. It
    /// is the tag of the request; ApiResultHandler takes the replies and sets its state.
    /// </summary>
    internal class ApiCommand
    {
        internal enum APICOMMAND { SET_RELAY, OTA_VALIDATE, OTA_PREPARE, OTA_SEND, OTA_ACTIVATE, RESET, LOG_DATA, PING, MODULE_INFO, CLOCK, STACK_STATUS, NETWORK_INFO, PROTOCOL, POWER_INFO, NODE_TABLE, OWNERSHIP }

        internal delegate void ApiCommandHandler(ApiCommand cmd);

        internal static PWCommandResultHandler ApiResultHandler = new PWCommandResultHandler(_apiResultHandler);

        /// <summary>
        /// Commands still waiting. A command joins in its constructor and leaves in Finish, when it
        /// ends or is cancelled.
        /// </summary>
        private static List<ApiCommand> _pending = new List<ApiCommand>();

        internal APICOMMAND Command;
        internal PWModule Module;
        internal ulong ApiHandle;
        internal PWRequestPriority Priority = PWRequestPriority.Normal;
        internal string Name;
        internal PWNetworkInterface IONetwork;
        internal ApiCommandHandler PostTimeHandler;
        internal PWCommandState State = PWCommandState.Unsent;
        internal PWCommandState Prestate = PWCommandState.Unsent;
        internal PWCommandResult Result;
        internal double Progress;
        internal int Retries;

        /// <summary>
        /// Stays set once the command finishes, so later waits return at once.
        /// </summary>
        private ManualResetEvent _done = new ManualResetEvent(false);

        internal ApiCommand(APICOMMAND command, PWModule mod)
        {
            Command = command;
            Module = mod;
            Name = command.ToString();
            lock (_pending)
            {
                _pending.Add(this);
            }
        }

        internal bool IsSuccess
        {
            get { return State == PWCommandState.Finished; }
        }

        internal bool IsFinished
        {
            get { return State == PWCommandState.Finished || IsError; }
        }

        internal bool IsError
        {
            get
            {
                return State == PWCommandState.Timeout || State == PWCommandState.Error || State == PWCommandState.Canceled
                    || State == PWCommandState.ErrorQueuing || State == PWCommandState.TimeoutRequesting || State == PWCommandState.Unsupported;
            }
        }

        /// <summary>Waits until the command is finished; false when the time ran out.</summary>
        internal bool Wait(int ms)
        {
            // A wait that times out still succeeds when the state is already final.
            return _done.WaitOne(ms, false) || IsFinished;
        }

        /// <summary>Waits again while the IO stack still retries the request.</summary>
        internal bool WaitAndRetry(int ms, int retries)
        {
            // Waits up to retries + 1 times. For example, retries 2 with 5000 ms waits at most 15
            // s.
            for (int i = 0; i <= retries; i++)
            {
                if (Wait(ms)) return IsSuccess;
            }
            return IsSuccess;
        }

        internal void Set()
        {
            _done.Set();
        }

        internal void Cancel()
        {
            // A handle of 0 was never queued, so there is no queued request to cancel.
            if (ApiHandle != 0) PWRequestQueueManager.CancelRequest(ApiHandle);
            State = PWCommandState.Canceled;
            Finish();
        }

        private void Finish()
        {
            lock (_pending)
            {
                _pending.Remove(this);
            }
            _done.Set();
        }

        /// <summary>Cancels the commands still waiting for replies from the network.</summary>
        internal static void CancelAll(PWNetwork netw)
        {
            List<ApiCommand> cmds;
            lock (_pending)
            {
                // Copied under the lock, because Cancel removes each command from the list.
                cmds = new List<ApiCommand>(_pending);
            }
            foreach (ApiCommand cmd in cmds)
            {
                // A null network cancels every command; otherwise only those whose module is on a
                // network with that Id.
                if (netw == null || (cmd.Module != null && cmd.Module.Network != null && cmd.Module.Network.Id == netw.Id))
                {
                    cmd.Cancel();
                }
            }
        }

        private static void _apiResultHandler(object sender, ulong handle, PWCommandResultEventArgs e)
        {
            ApiCommand cmd = e.Tag as ApiCommand;
            // Replies whose tag is not an ApiCommand are ignored.
            if (cmd == null) return;
            cmd.Prestate = e.CommandState;
            cmd.Retries = e.Retries;
            // Progress is in percent, e.g. part 3 of 4 gives 75.
            if (e.PartCount > 0) cmd.Progress = 100.0 * e.PartIndex / e.PartCount;
            if (e.CommandResult != null) cmd.Result = e.CommandResult;
            // Intermediate receive states go only to Prestate, so State moves only on a real
            // change.
            if (e.CommandState != PWCommandState.RcvResp1Done && e.CommandState != PWCommandState.StillReceiving)
            {
                cmd.State = e.CommandState;
            }
            if (cmd.PostTimeHandler != null) cmd.PostTimeHandler(cmd);
            // Finish takes the command off the pending list and wakes the waiters.
            if (cmd.IsFinished) cmd.Finish();
        }
    }
}
