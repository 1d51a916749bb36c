using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Valnelix.Util;
using Xunit;
using ZenriLia;

namespace Valnelix.Tests.WatchDog
{
    public class WatchDogThreadTests
    {
        [Fact]
        public void RestartsAProgramWhoseHeartbeatStopped()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wdtest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string appid = "wdtest_app_" + Guid.NewGuid().ToString("N");
            string ownid = "wdtest_dog_" + Guid.NewGuid().ToString("N");
            string marker = Path.Combine(dir, "restarted");

            // The watched program: a running process registered with its start info, that
            // sends no heartbeats.
            Process app = Process.Start(new ProcessStartInfo("sleep", "600") { UseShellExecute = false });
            try
            {
                PWProcess.Register(appid, "", dir, "");
                PWProcess.SetRegisterValue(appid, "Pid", app.Id);
                PWProcess.SetRegisterValue(appid, "FileName", "/bin/sh");
                // The marker path is relative, so it only appears in dir if the restart runs with
                // dir as its working directory.
                PWProcess.SetRegisterValue(appid, "Arguments", "-c \"touch restarted\"");
                // The heartbeat is five minutes old from the start, so the watchdog treats the
                // program as hung without waiting for a real timeout.
                PWProcess.SetRegisterValue(appid, "HeartBeat", DateTime.UtcNow.AddMinutes(-5).Ticks);

                PWProcess.Register(ownid, "", ".", "");
                var runner = new System.Threading.Thread(() => WatchDogThread.RunThread(ownid, new List<string> { appid }, 5, dir));
                runner.Start();
                // 30 s grace, 10 s before stopping, then the restart.
                DateTime until = DateTime.Now.AddSeconds(70);
                while (!File.Exists(marker) && DateTime.Now < until)
                {
                    System.Threading.Thread.Sleep(500);
                }
                // The stop flag ends RunThread's loop, and the bounded Join keeps a stuck watchdog
                // from hanging the test.
                PWProcess.SetRegisterValue(ownid, "Stop", PWStop.ThisInstance);
                runner.Join(10000);

                Assert.True(app.HasExited, "the hung program is stopped");
                Assert.True(File.Exists(marker), "the program is started again");
                Assert.False(PWProcess.IsRegistered(appid));
                string log = File.ReadAllText(Directory.GetFiles(dir, "*watchdog_*.log")[0]);
                Assert.Contains("Restarting application /bin/sh", log);
            }
            finally
            {
                // Kills the sleep process if the watchdog never stopped it, so it does not linger
                // for 600 s.
                if (!app.HasExited) app.Kill();
                PWProcess.Unregister(ownid);
                Directory.Delete(dir, true);
            }
        }
    }
}
