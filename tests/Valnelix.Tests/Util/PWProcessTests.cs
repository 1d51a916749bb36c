using System;
using System.Diagnostics;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.Util
{
    public class PWProcessTests
    {
        [Fact]
        public void RegisterKeepsStartInfoHeartbeatAndStopRequest()
        {
            // A fresh id per run, so no entry of another run or test is touched.
            string id = "pwtest_" + Guid.NewGuid().ToString("N");
            Assert.Null(PWProcess.GetStartInfo(id));
            // An id that was never registered reports int.MaxValue as its heartbeat age.
            Assert.Equal(int.MaxValue, PWProcess.GetHeartBeatAge(id));

            PWProcess.Register(id, "/a=1 /b", "/tmp", "db.db3");
            try
            {
                ProcessStartInfo si = PWProcess.GetStartInfo(id);
                Assert.Equal("/a=1 /b", si.Arguments);
                Assert.Equal("/tmp", si.WorkingDirectory);
                Assert.True(PWProcess.GetHeartBeatAge(id) <= 1);
                Assert.False(PWProcess.StopRequested(id));

                PWProcess.SetRegisterValue(id, "Stop", PWStop.ThisInstance);
                Assert.True(PWProcess.StopRequested(id));
            }
            finally
            {
                // Unregisters even when an assert fails, so the entry doesn't outlive the test.
                PWProcess.Unregister(id);
            }
            Assert.False(PWProcess.IsRegistered(id));
        }

        [Fact]
        public void UnregisterLeavesAnEntryOfAnotherProcess()
        {
            string id = "pwtest_" + Guid.NewGuid().ToString("N");
            PWProcess.Register(id, "", ".", "");
            // Pid 1 stands for another process. Unregister leaves such an entry in place and
            // removes it only once the Pid is this process's own.
            PWProcess.SetRegisterValue(id, "Pid", 1);
            PWProcess.Unregister(id);
            Assert.True(PWProcess.IsRegistered(id));
            PWProcess.SetRegisterValue(id, "Pid", Process.GetCurrentProcess().Id);
            PWProcess.Unregister(id);
            Assert.False(PWProcess.IsRegistered(id));
        }
    }
}
