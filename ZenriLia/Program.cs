/*
 * Parses switches of the form /name=value or -name=value, registers this process under the given
 * id, and hands control to the watchdog loop when both an id and at least one app id are supplied.
 * Unregistration sits in a finally block, so it runs even after a swallowed exception.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.Util;

namespace ZenriLia {
    static class Program {
        /// <summary>
        /// Checked by the watchdog loop on each pass; once true, the loop breaks and the watchdog
        /// ends.
        /// </summary>
        public static bool IsShuttingDown;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string ownid = "";
            string logpath = "";
            List<string> appids = new List<string>(2);
            int timeout = 5; // in seconds

            foreach (string arg in args) {
                string s = arg.Trim();

                if (s.Length > 0) {
                    if (s[0] == '/' || s[0] == '-') {
                        // Splitting on '=' keeps only the text up to a second '=' in the value, so
                        // /logpath=a=b yields the value a.
                        string[] nvp = s.Split('=');
                        s = nvp[0].Substring(1).ToLower();
                        string value = (nvp.Length > 1) ? nvp[1].Trim('\'', '"', ' ') : "";

                        try {
                            switch (s) {
                            case "id":
                                ownid = value;
                                break;
                            case "appid":
                                if (value.Length > 0) {
                                    appids.Add(value);
                                }
                                break;
                            case "timeout":
                                int n;
                                // A non-numeric timeout such as /timeout=abc leaves the default of
                                // 5 seconds in place.
                                if (int.TryParse(value, out n)) {
                                    timeout = n;
                                }
                                break;
                            case "logpath":
                                logpath = value;
                                break;
                            }
                        } catch (Exception) {
                        }
                    }
                }
            } // for each

            try {
                PWProcess.Register(ownid, string.Join(" ", args), ".", "");

                // Without an id or any app id the watchdog is skipped and Main goes straight to
                // unregistering.
                if (ownid.Length > 0 && appids.Count > 0) {
                    WatchDogThread.RunThread(ownid, appids, timeout, logpath);
                }

            } catch (Exception) { }
            finally {
                PWProcess.Unregister(ownid);
            }
        }
    }
}
