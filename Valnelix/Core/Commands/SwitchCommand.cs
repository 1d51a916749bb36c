/*
 * Builds an API command that sets a module's relay on or off, at medium priority and with no
 * follow-up power query. A readable name with the module and, when one is linked, its appliance is
 * set only when module or error tracing is on.
 */
using Valnelix.IO.DataTypes;
using Valnelix.Dal;

namespace Valnelix.Core.Commands
{
    internal class SwitchCommand : ApiCommand
    {
        internal bool SwitchOn;
        internal bool PostPowerQuery;

        internal SwitchCommand(PWModule mod, bool switchon)
            : base(APICOMMAND.SET_RELAY, mod)
        {
            SwitchOn = switchon;
            PostPowerQuery = false;
            Priority = PWRequestPriority.Medium;  // Medium
            if (Valnelix.Settings.PWSettings.TraceModules || Valnelix.Settings.PWSettings.TraceErrors)
            {
                if (mod.ApplianceId > 0)
                    Name = string.Format("Switch {0} '[{1}] {2}'", switchon ? "On" : "Off", mod.Name, mod.Appliance.Name);
                else
                    Name = string.Format("Switch {0} '[{1}]'", switchon ? "On" : "Off", mod.Name);
            }
        }
    }
}
