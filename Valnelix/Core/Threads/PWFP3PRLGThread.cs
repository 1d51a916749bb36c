/*
 * Polls a three-channel pulse logger over HTTP, with one background thread per module serial, and
 * turns its logged pulse counters into stored pulse and power-usage data for three custom meters.
 * Each pass locates the module through PWFPAnnounce, reads its node info, and resumes after the
 * last complete address stored on the channel-1 meter, reading at most 100 entries. Differences
 * between consecutive entries are stored per channel and rolled up by hour into power log entries,
 * and the new resume address is stored on all three meters. The static dictionary keyed by serial
 * tracks the live threads.
 */
using System;
using System.Data;
using System.IO.Ports;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using Valnelix.IO;
using Valnelix.Net;
using Valnelix.Util;
using Valnelix.Debug;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.IO.Remote;

namespace Valnelix.Core.Threads
{
	internal class PWFP3PRLGThread : PWThread {

		private static Dictionary<string, PWFP3PRLGThread> _instances = new Dictionary<string,PWFP3PRLGThread>();

    public static void SearchDevices()
    {
    }

    /// <summary>
    /// Removes the serial's entry whenever its thread is missing or no longer alive, so a dead
    /// thread does not keep StartThread from creating a new one.
    /// </summary>
    public static bool IsThreadRunning(string serial)
    {
      lock (_instances)
      {
        PWFP3PRLGThread instance = null;
        try
        { 
          // multiple threads 
          if (_instances.TryGetValue(serial, out instance) && instance.IsAlive)
          {
            return (true);
          }
        }
        catch
        {
        }
        // also signal ending of thread as IsRunning == false; applications should stop here;
        _instances.Remove(serial);
        return (false);
      }
    }

    public static void StartThread(string serial)
    {
      if (IsThreadRunning(serial)) return;
      new PWFP3PRLGThread(serial);
    }
    public static void StopThread(string serial)
    {
      try
      {
        if (!_instances.ContainsKey(serial))
        {
          return;
        }

        _instances[serial].Stop();
      }
      catch (Exception)
      {
      }
      _instances.Remove(serial);
    }

    /// <summary>
    /// Iterates a copy because each stopping thread removes its own entry in its finally block.
    /// </summary>
    public static void StopThreads()
    {
      List<PWFP3PRLGThread> kill = new List<PWFP3PRLGThread>(_instances.Values);
      foreach (PWFP3PRLGThread instance in kill)
      {
        instance.Stop();
      }
    }

    #region Thread
    #region PWFP3PRLGThread.cs

    /// <summary>
    /// A serial already in the dictionary gets no new thread. The serial travels in a one-element
    /// object array, the shape _ParameterizedThread checks before doing anything.
    /// </summary>
    private PWFP3PRLGThread(string serial)
    {
      if (_instances.ContainsKey(serial))
        return;
      lock (_instances)
      {
        _instances.Add(serial, this);
      }

      this.Start(new object[] { serial });
    }

    private class ModuleInfo
    {
      public string HWType;
      public string Mac;
      public string Serial;
      public DateTime FWVersion;
      public DateTime Clock;
      public int LogInterval;
      public int CurrentLogIndex;
      public int MaxLogIndex;
    }

    /// <summary>
    /// Its defaults, Index 0 and Date MinValue, are what RequestLogEntry returns on any failure.
    /// Data has four slots so channels 1 to 3 index it directly, and slot 0 stays 0.
    /// </summary>
    private class LogEntry
    {
      public int Index;
      public DateTime Date = DateTime.MinValue;
      public int[] Data = new int[4];
    }

    private ModuleInfo RequestModuelInfo(String url)
    {

			ModuleInfo mi = new ModuleInfo();

      XmlDocument doc = GetXmlRequest(url);
      if (doc == null)
      {
        return null;
      }

      XmlNode node = doc.DocumentElement.OwnerDocument.SelectSingleNode("/NodeInfo");

      mi.HWType = node.SelectSingleNode("Type").InnerText;
      mi.Mac = node.SelectSingleNode("MAC").InnerText;
			mi.Serial = mi.Mac.Replace(":", "").Replace("-","");
      mi.FWVersion = DateTime.Parse(node.SelectSingleNode("FWVersion").InnerText).ToUniversalTime();
      mi.Clock = DateTime.Parse(node.SelectSingleNode("ClockInfo").InnerText).ToLocalTime();
      mi.LogInterval = int.Parse(node.SelectSingleNode("LogInterval").InnerText);
      mi.CurrentLogIndex = int.Parse(node.SelectSingleNode("CurrentLogIndex").InnerText);
      mi.MaxLogIndex = int.Parse(node.SelectSingleNode("MaxLogIndex").InnerText);

      return (mi);

    }

    private string _pwfpserial;
    private XmlDocument GetXmlRequest(String url)
    {

      if (PWSettings.TraceToWindow)
      {
        Tracing.Trace("PWFP3PRLG", _pwfpserial, "GET: {0}", url);
      }

      string response = Http.GetRequest(url, true);
      if (response == null)
      {
        return null;
      }

      if (PWSettings.TraceToWindow)
      {
        Tracing.Trace("PWFP3PRLG", _pwfpserial, "DATA: {0}", response);
      }
      Thread.Sleep(50);

      // catch result==<?xml version="1.0" encoding="ascii"?> without <?xml ... ?>;
      if (!response.Trim().StartsWith("<?xml"))
      {
        response = "<?xml version=\"1.0\"?>\r\n" + response;
      }

      XmlDocument doc = new XmlDocument();
      // With no resolver, external resources referenced by the response are not fetched while
      // loading.
      doc.XmlResolver = null;
      try
      {
        doc.LoadXml(response);
        return (doc);
      }
      catch (Exception)
      {
      }
      return (null);
    }

    private LogEntry RequestLogEntry(String url)
    {

      LogEntry le = new LogEntry();

      try
      {
        PWCore.dbgWrite("PWFP3PRLGThread.RequestLogEntry: {0}", url);
        XmlDocument doc = GetXmlRequest(url);
        if (doc == null)
        {
          return le;
        }

        // Only a ReadStatus of Success fills the entry; anything else returns the default entry,
        // which callers treat as a failed read by its Index of 0.
        XmlNode node = doc.DocumentElement.OwnerDocument.SelectSingleNode("/ReadLogResponse");
        if (node.SelectSingleNode("ReadStatus").InnerText != "Success")
        {
          return le;
        }

        le.Date = DateTime.Parse(node.SelectSingleNode("LogDate").InnerText).ToUniversalTime();
        le.Index = int.Parse(node.SelectSingleNode("IndexNo").InnerText);

        for (int i = 1; i <= 3; i++)
        {
          try
          {
            le.Data[i] = int.Parse(node.SelectSingleNode(String.Format("PulseEntry{0}", i)).InnerText);
          }
          catch
          {
            // nil entry when unused;
            le.Data[i] = 0;
          }
        }
      }
      catch (Exception e)
      {
        PWCore.dbgWrite("PWFP3PRLGThread.RequestLogEntry: {0}", e.Message);
      }

      return (le);

    }

    protected override void _ParameterizedThread(object data)
    {
      if (!(data is object[]) || ((object[])data).Length != 1)
        return;

      
      // We have been asked to sleep for a while, and take it kind of easy;
      _thread.Priority = ThreadPriority.Lowest;

      string serial = (string)((object[])data)[0];
      _pwfpserial = serial;

      try
      {

        PWCore.dbgWrite("Starting PWFP3PRLGThread for {0}", serial);

        DateTime lastcleanup = DateTime.MinValue;

        bool queryforip = true;
        while (!this._stopThread)
        {

          bool moreremote = false;

          // The IP lookup is forced on the first pass and after a failed lookup or node-info read;
          // otherwise the known address is reused.
          PWFPAnnounce.PWFPInfo ai = PWFPAnnounce.QueryForModule(serial, queryforip);
          queryforip = false;

          if (ai == null)
          {
            PWCore.dbgWrite("Unknown PWFP module: {0}:", serial);
            this.Wait(10000);
            queryforip = true;
            continue;
          }
          else if (ai.Type != "PWFP-3PRLG")
          {
            PWCore.dbgWrite("Incorrect module Type: {0}={1}:", serial, ai.Type);
            // A module of another type ends the thread instead of retrying.
            break;
          }

          try
          {
            ModuleInfo mi = this.RequestModuelInfo(String.Format("http://{0}:{1}/NodeInfo.cgi", ai.IPAddress, ai.Port));
            // Until the module reports a MAC and a positive log index and interval, retry every
            // minute; the address is looked up again only when no node info or MAC came back.
            if (mi == null || mi.Mac == null || mi.CurrentLogIndex <= 0 || mi.LogInterval <= 0)
            {
              this.Wait(60000);
              queryforip = (mi == null || mi.Mac == null);
              continue;
            }

            if (Math.Abs(DateTime.Now.Subtract(mi.Clock).TotalMinutes) > 5)
            {
              PWCore.dbgWrite("Clock out of sync on PWFP module on port {0}: now={1}, module={2}", serial, PWFormat.ISODateTimeString(DateTime.Now), PWFormat.ISODateTimeString(mi.Clock));
            }

						List<PWCustomMeter> meters = new List<PWCustomMeter>(4);
						// Slot 0 stays null so the list index equals the channel number 1 to 3.
						meters.Add(null);
						meters.Add(PWCustomMeter.CheckMeter(0x3ED, "P_", mi.Serial + "_1", null, DateTime.Now));
						meters.Add(PWCustomMeter.CheckMeter(0x3ED, "P_", mi.Serial + "_2", null, DateTime.Now));
						meters.Add(PWCustomMeter.CheckMeter(0x3ED, "P_", mi.Serial + "_3", null, DateTime.Now));

            DateTime fseen = DateTime.MaxValue;
            for (int channel = 1; channel <= 3; channel++)
            {

              PWCustomMeter meter = meters[channel];

              // Module metadata is refreshed only when the reported firmware date differs; the
              // current log index is written on every pass.
              if (meter.Module.FirmwareVersion != mi.FWVersion)
              {
                meter.Module.FirmwareVersion = mi.FWVersion;
                meter.Module.HardwareVersion = mi.HWType;
                meter.Module.LogDate = mi.Clock;
                meter.Module.LogInterval = mi.LogInterval;
              }
              meter.Module.LogAddress = mi.CurrentLogIndex;
              // fseen ends as the earliest creation date among the three channels, taken from the
              // appliance when one is attached and from the module otherwise.
              if (meter.Module.Appliance != null)
              {
                if (fseen > meter.Module.Appliance.CreatedDate)
                {
                  fseen = meter.Module.Appliance.CreatedDate;
                }
              }
              else
              {
                if (fseen > meter.Module.CreatedDate)
                {
                  fseen = meter.Module.CreatedDate;
                }
              }

            }
            fseen = fseen.ToUniversalTime();


            // The channel-1 meter's address drives all three channels. It is at least 1, and when
            // it equals the module's current index there are no new entries, so the thread waits
            // 20 seconds.
            int laddr = Math.Max(meters[1].Module.LastCompleteAddress, 1);
            if (laddr == mi.CurrentLogIndex)
            {
              this.Wait(20000);
              continue;
            }

            LogEntry lastentry = this.RequestLogEntry(String.Format("http://{0}:{1}/log.cgi?Index={2}", ai.IPAddress, ai.Port, laddr));
            if (lastentry.Date < fseen)
            {
              // last complete value is too far back; hunt backwards from the current index;
              int addr = mi.CurrentLogIndex;
              // Steps back 24 entries at a time from the current index, so 500 reads 476, 452 and
              // so on, until an entry dated before fseen or an index at or below 0. A failed read
              // has Date MinValue, which also ends the search.
              do
              {
                addr -= 24;
                Thread.Sleep(100);
                lastentry = this.RequestLogEntry(String.Format("http://{0}:{1}/log.cgi?Index={2}", ai.IPAddress, ai.Port, addr));
              } while (addr > 0 && lastentry.Date >= fseen);
              laddr = addr;
            }

            // Once the resume point has reached MaxLogIndex after a wrap, continue from index 1;
            // lastentry stays the entry at MaxLogIndex as the base for the next deltas.
            if (mi.CurrentLogIndex < laddr && laddr >= mi.MaxLogIndex)
            {
              laddr = 0;
            }

            // After a wrap the current index is below the resume point, so this pass reads up to
            // MaxLogIndex. With laddr 10 and current index 350, caddr is capped at 110 and the
            // next pass follows after 2 seconds.
            int caddr = (mi.CurrentLogIndex < laddr) ? mi.MaxLogIndex : mi.CurrentLogIndex;
            if (caddr > laddr + 100)
            {
              moreremote = true;
              caddr = laddr + 100;
            }

            int oaddr = laddr;
            List<DateTime> accs = new List<DateTime>();
            DateTime mindate = DateTime.MaxValue;
            DateTime maxdate = DateTime.MinValue;
            for (int addr = laddr + 1; addr <= caddr; addr++)
            {

              LogEntry le = null;
              // Up to 5 attempts per index, with a 5-second sleep after each failed one. An index
              // that still cannot be read ends the pass, and the next pass resumes after the last
              // entry read.
              for (int retries = 0; retries < 5 && (le == null || le.Index == 0); retries++)
              {
                le = this.RequestLogEntry(String.Format("http://{0}:{1}/log.cgi?Index={2}", ai.IPAddress, ai.Port, addr));
                if (le.Index <= 0)
                {
                  Thread.Sleep(5000);
                }
              }
              if (le.Index <= 0)
              {
                break;
              }

              for (int channel = 1; channel <= 3; channel++)
              {

                PWCustomMeter meter = meters[channel];
                // Entries dated before the module's first-seen date are ignored for that channel;
                // the first accepted entry sets FirstSeenLogAddress once.
                if (le.Date.ToLocalTime() < meter.Module.FirstSeenDate)
                {
                  continue;
                }

                if (meter.Module.FirstSeenLogAddress <= 0)
                {
                  meter.Module.FirstSeenLogAddress = le.Index;
                }

                // Pulses for this entry are its counter minus the previous entry's counter; a zero
                // difference stores nothing.
                double deltapulses = (le.Data[channel] - lastentry.Data[channel]);
                if (deltapulses != 0)
                {

                  PWPulseLog log = PWPulseLog.Get(meter.Module, le.Date);
                  log.PulseCount = deltapulses;
                  log.Store();

                  // Truncates the entry time to its hour, so 14:37 maps to 14:00; mindate and
                  // maxdate bound the hours that received pulses.
                  DateTime accdate = le.Date.Date.AddHours(le.Date.Hour);
                  if (accs.Contains(accdate)) accs.Add(accdate);
                  if (accdate < mindate) mindate = accdate;
                  if (accdate > maxdate) maxdate = accdate;
                }
              }

              oaddr = addr;
              lastentry = le;

            }

            if (mindate <= maxdate)
            {
              for (int mchannel = 1; mchannel <= 3; mchannel++)
              {

                PWCustomMeter meter = meters[mchannel];
                // Each row's ld date and pl usage become a consumption power log entry for
                // ProcessEntries over the affected hour range.
                List<Hashtable> rows = PWPulseLog.GetData(meter.Module, mindate, maxdate, 60);

                List<PWPowerModuleLog.LogEntry> logs = new List<PWPowerModuleLog.LogEntry>();
                foreach (Hashtable hash in rows)
                {
                  DateTime ldate = (DateTime)hash["ld"];
                  double usage = (double)hash["pl"];
                  PWPowerModuleLog.PowerLogEntry le = new PWPowerModuleLog.PowerLogEntry();
                  le.valid = true;
                  le.logDate = ldate;
                  le.usagekWh = usage;
                  le.isProduction = false;
                  logs.Add(le);
                }
                PWPowerModuleLog.ProcessEntries(meter.Module, logs, false);

                meter.Module.LastCompleteAddress = oaddr;
                meter.Module.Store();

                // Pulse logs are cleaned only when the newest hour falls on a later day than the
                // last cleanup in this thread; lastcleanup is updated after the loop, so all three
                // channels are cleaned in the same pass.
                if (maxdate.Date > lastcleanup)
                {
                  PWPulseLog.CleanUp(meter.Module, maxdate.Date);
                }

              }
              lastcleanup = maxdate.Date;
            }
            else
            {
              // noting to do, no new data ..; just store the oaddr back;
              for (int mchannel = 1; mchannel <= 3; mchannel++)
              {
                PWCustomMeter meter = meters[mchannel];
                meter.Module.LastCompleteAddress = oaddr;
                meter.Module.Store();
              }
            }

            // Waits 2 seconds while a backlog remains, otherwise the log interval plus 2 minutes:
            // a LogInterval of 15 gives 17 minutes, or 1,020,000 ms.
            this.Wait(moreremote ? 2000 : (2 + meters[1].Module.LogInterval) * 60 * 1000);

          }
          catch (Exception e)
          {
            // A failed pass is logged and retried after 10 seconds unless a stop was requested.
            if (this._stopThread)
            {
              break;
            }

            PWCore.dbgWrite("PWFP3PRLGThread: {0}", e.Message);
            this.Wait(10000);
            continue;

          }

        }

      }
      catch (Exception e)
      {
        if (!this._stopThread)
        {
          PWCore.dbgWrite(String.Format("PWFP3PRLGThread: {0}", e.Message));
        }
      }
      finally
      {
        // The entry is removed however the loop ends, so IsThreadRunning then reports false and
        // StartThread can create a new thread.
        lock (_instances)
        {
          _instances.Remove(serial);
        }

        PWIO.dbgWrite("PWFP3PRLGThread stopped.");
      }
    }

		#endregion
		#endregion
	}
}
