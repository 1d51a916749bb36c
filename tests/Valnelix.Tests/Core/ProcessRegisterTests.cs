using System;
using System.Diagnostics;
using System.IO;
using Valnelix.Core;
using Valnelix.Settings;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.Core
{
    /// <summary>
    /// Programs register in the process register through PWApplication, give heartbeats while
    /// they poll StopRequested, and stop the programs that have their database open.
    /// </summary>
    [Collection("Database")]
    public class ProcessRegisterTests
    {
        [Fact]
        public void ProgramRegistersAndStopsTheOthersOnItsDatabase()
        {
            // Ids include a new Guid, so they cannot meet the registrations of other runs.
            string own = "coretest_" + Guid.NewGuid().ToString("N");
            string other = "coretest_" + Guid.NewGuid().ToString("N");
            string db = Path.Combine(Path.GetTempPath(), other + ".db3");
            string dbPath = PWSettings.DatabasePath;
            // A real process gives the other registration a pid that can be stopped.
            Process sleeper = Process.Start(new ProcessStartInfo("sleep", "60") { UseShellExecute = false });
            try
            {
                PWApplication.ParseCommandArguments(new string[] { "/id=" + own, "/db=" + db });
                Assert.Equal(own, PWApplication.ApplicationId);
                // The first registration under an id returns true.
                Assert.True(PWApplication.RegisterOrShow());
                Assert.NotNull(PWApplication.GetRegistration(own));
                Assert.False(PWApplication.StopRequested);
                Assert.True(PWProcess.GetHeartBeatAge(own) <= 1);

                // Another running program on the same database, registered under its own id.
                PWProcess.Register(other, "", ".", db);
                PWProcess.SetRegisterValue(other, "Pid", sleeper.Id);
                // The sleeper is checked right after the call returns, and its registration must
                // be gone too.
                PWApplication.StopApplicationsWithDatabase(db);
                Assert.True(sleeper.HasExited);
                Assert.Null(PWApplication.GetRegistration(other));

                // A second instance of a running program is not registered again.
                PWProcess.SetRegisterValue(own, "Pid", Process.Start(new ProcessStartInfo("sleep", "5") { UseShellExecute = false }).Id);
                Assert.False(PWApplication.RegisterOrShow());
                // The pid is pointed back at this process, so the stop flag and Unregister below
                // act on it.
                PWProcess.SetRegisterValue(own, "Pid", Process.GetCurrentProcess().Id);

                PWProcess.SetRegisterValue(own, "Stop", PWStop.ThisInstance);
                Assert.True(PWApplication.StopRequested);
                PWApplication.Unregister();
                Assert.Null(PWApplication.GetRegistration(own));
            }
            finally
            {
                if (!sleeper.HasExited) sleeper.Kill();
                // Removes the other registration if an assertion failed before it was stopped.
                PWProcess.StopApplication(other);
                PWSettings.DatabasePath = dbPath;
                // The /id given above stays in PWApplication, so it is reset to the test
                // assembly's name.
                PWApplication.ParseCommandArguments(new string[] { "/id=" + Path.GetFileNameWithoutExtension(typeof(ProcessRegisterTests).Assembly.Location) });
            }
        }
    }
}
