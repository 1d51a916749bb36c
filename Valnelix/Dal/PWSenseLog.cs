/*
 * Records temperature and humidity readings per module and log date in a main table and a second
 * table named after it with "_tmp" appended, ties each reading to a room, and reads the readings
 * back as averaged slots padded for display. Init must run first, since every query uses the table
 * names it sets. Get and GetFromHour use a per-module cache of the latest log date to decide
 * whether a reading becomes a new in-memory row or loads the stored one, and Store then inserts or
 * updates it. GetData joins main-table averages with newer temp-table averages, and FormatData
 * turns them into fixed-interval lists through AddToList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Valnelix.Util;

namespace Valnelix.Dal
{
  public class PWSenseLog: PWDataObject
  {
    #region static
    /// <summary>
    /// Singleton created by Init and returned by Root; it stays null until Init has run.
    /// </summary>
    internal static PWSenseLog _instance;
    internal static string _tablename;
    internal static string _tmptablename;

    /// <summary>
    /// Runs once: later calls return at the guard. If the type's table is "X", the temp table
    /// becomes "X_tmp".
    /// </summary>
    public override void Init()
    {
      if (_instance != null)
      {
        return;
      }
      _tablename = GetTableName(GetType());
      _tmptablename = _tablename + "_tmp";
      _instance = new PWSenseLog();
    }

    public override string TableName
    {
      get { return _tablename; }
    }

    /// <summary>Is actually always the same table.</summary>
    /// <param name="isproducing">boolean (ignored)</param>
    /// <returns>"Sense_Log"</returns>
    public static string GetTableName(bool isproducing)
    {
      return "Sense_Log";
    }

    public static PWSenseLog Root
    {
      get { return _instance; }
    }

    public static void ClearCache()
    {
    }

    /// <summary>Assigns the senselog entries of a module within a period to the given room.</summary>
    /// <param name="mod">The module whose entries are assigned</param>
    /// <param name="room">Belonging room</param>
    /// <param name="startdate">Start</param>
    /// <param name="enddate">End</param>
    public static void AssignData(PWModule mod, PWRoom room, DateTime startdate, DateTime enddate)
    {
      // The row condition keeps one module's rows whose LogDate lies in the range built by
      // SQLBetweenDateTimes, and sets their RoomID directly in the database.
      string sqlupdate = "UPDATE [{0}] SET [RoomID]={1} WHERE [ModuleID]={2} AND {3}";
      string sql = string.Format(sqlupdate, _tablename, room.Id, mod.Id, PWDBObject.SQLBetweenDateTimes("LogDate", startdate, enddate));
      PWDBObject.ExecuteQuery(sql);
    }
    /// <summary>
    /// Assigns senselog entries without a room to the room their module
    /// was linked to at the log date.
    /// Updates data directly with queries.
    /// </summary>
    public static void AssignData()
    {
      // Remove all entries belonging to no module.
      string sqldel = string.Format("DELETE FROM [{0}] WHERE [ModuleID]=0", _tablename);
      // Module-less rows are removed first, so the per-module loop below never sees ModuleID 0.
      PWDBObject.ExecuteQuery(sqldel);

      string sql2;
      // A RoomID of zero or less marks a row as not yet assigned.
      List<int> allmoduleids = PWDBObject.FetchIntList(string.Format("SELECT DISTINCT [ModuleID] FROM [{0}] WHERE [RoomID]<=0", _tablename));
      int count = 0;
      foreach (int moduleid in allmoduleids)
      {
        List<Hashtable> rows = PWDBObject.FetchList(string.Format("SELECT * FROM [{0}] WHERE [ModuleID]={1} AND [RoomID]<=0", _tablename, moduleid));
        foreach (Hashtable row in rows)
        {
          // The progress callback fires before rows 0, 100, 200 and so on, with the running count
          // passed as both arguments.
          if (count % 100 == 0) 
          { 
            if(_propgressCallback != null) _propgressCallback(count, count); 
          }
          count++;

          DateTime logdate = (DateTime)row["LogDate"];
          // The module's state is taken as it was at the log date, so RoomId and RoomLinkDate
          // refer to that moment.
          PWModule mod = PWModule.GetFromHistory((int)row["ModuleID"], logdate);
          int roomid;
          // A reading taken after the module was linked to its current room belongs to that room.
          // An earlier reading uses the first room related at that date, or -1 when none is found,
          // so the row still matches RoomID<=0 on the next run.
          if (logdate > mod.RoomLinkDate)
          {
            roomid = mod.RoomId;
          }
          else
          {
            List<int> ids = mod.GetRelatedIds(typeof (PWRoom), logdate);
            roomid = ids.Count > 0 ? ids[0] : -1; 
          }
          row["RoomID"] = roomid;
          // ModuleID and LogDate together identify the row, so the whole row is written back under
          // that pair.
          sql2 = PWDBObject.BuildUpdate(_tablename, row, string.Format("[ModuleID]={0} AND [LogDate]={1}", (int)row["ModuleID"], PWDBObject.ToSQLDateTime(logdate)));
          PWDBObject.ExecuteQuery(sql2);
        }
      }
    }
    #endregion
    #region public properties
    /// <summary>
    /// Fields mirror the table columns. When _newRow is true, Store inserts instead of updating.
    /// </summary>
    public int moduleId;
    public int RoomId;
    public DateTime LogDate;
    public double Temperature;
    public double Humidity;
    public bool _newRow;
    #endregion
    #region private members
    private PWModule _module;
    #endregion

    /// <summary>
    /// Copies the columns of a database row into the fields. A missing key or a failed cast stops
    /// the copying at that field: earlier fields keep their new values and later ones keep their
    /// old values.
    /// </summary>
    public void _init(Hashtable row)
    {
      if (row != null)
      {
        try
        {
          moduleId = (int)row["ModuleID"];
          LogDate = (DateTime)row["LogDate"];
          Temperature = (double)row["Temperature"];
          Humidity = (double)row["Humidity"];
          RoomId = (int)row["RoomID"];
        }
        catch (Exception) 
        {
        }
      }
    }
    #region constructors
    public PWSenseLog()
    {
    }

    public PWSenseLog(Hashtable row)
      : base(row)
    {
      _init(row);
    }

    /// <summary>
    /// Caches the latest known LogDate per module for Get and GetFromHour. Locking on the
    /// dictionary itself makes the two methods take turns.
    /// </summary>
    private static Dictionary<PWModule, DateTime> _sensloglastdate = new Dictionary<PWModule, DateTime>();

    public static PWSenseLog Get(PWModule mod, DateTime date, double temperature, double humidity)
    {
      PWSenseLog pw = null;
      
      lock (_sensloglastdate)
      {
        DateTime lastdate;
        // On the first reading for a module, the cache is seeded from the table's MAX(LogDate).
        // When FetchRow returns null, the incoming date is used, so that first reading does not
        // count as newer.
        if(!_sensloglastdate.TryGetValue(mod, out lastdate))
        {
          // get max date from mytable, if exists, otherwise set it to current
          Hashtable maxdatetable = PWDBObject.FetchRow(string.Format("SELECT MAX([LogDate]) AS ld FROM [{0}] WHERE [ModuleId]={1}", _tablename, mod.Id));
          lastdate = _sensloglastdate[mod] = maxdatetable == null ? date : (DateTime) maxdatetable["ld"];
        }
        // if log date is past, return preload, otherwise add new entry
        if(date > lastdate)
        {
          _sensloglastdate[mod] = date;
          pw = new PWSenseLog(mod, date, temperature, humidity, true);
        }
        else
        {
          pw = new PWSenseLog(mod, date);          
          pw.Temperature = temperature;
          pw.Humidity = humidity;
        }
      }
      return pw;
    }

    /// <summary>
    /// Works like Get but compares whole hours and returns null instead of loading an existing row.
    /// For example, with last 10:45, a reading at 10:59 gives 10:00 against 10:00 and returns null,
    /// while 11:02 gives 11:00 and creates an entry; the cache then holds 11:02, not 11:00.
    /// </summary>
    public static PWSenseLog GetFromHour(PWModule mod, DateTime date, double temperature, double humidity)
    {
      PWSenseLog pw = null;

      lock (_sensloglastdate)
      {
        DateTime lastdate;
        if (!_sensloglastdate.TryGetValue(mod, out lastdate))
        {
          // get max date from mytable, if exists, otherwise set it to current
          Hashtable maxdatetable = PWDBObject.FetchRow(string.Format("SELECT MAX([LogDate]) AS ld FROM [{0}] WHERE [ModuleId]={1}", _tablename, mod.Id));
          lastdate = _sensloglastdate[mod] = maxdatetable == null ? date : (DateTime)maxdatetable["ld"];
        }
        // get data from hours
        lastdate = lastdate.Date.AddHours(lastdate.Hour);
        DateTime logdate = date.Date.AddHours(date.Hour);
        // only add a new entry when the hour is past the last one
        if (logdate > lastdate)
        {
          _sensloglastdate[mod] = date;
          pw = new PWSenseLog(mod, date, temperature, humidity, true);
        }
      }
      return pw;
    }
    #endregion

    #region object primary keys
    /// <summary>
    /// Loads the main-table row for this module and date, if one exists. SetRoom then fills RoomId
    /// only when the loaded row had no positive room.
    /// </summary>
    public PWSenseLog(PWModule mod, DateTime date)
    {
      _module = mod;
      moduleId = mod.Id;
      LogDate = date;
      Load(mod.Id, date);
      SetRoom(mod, date);
    }

    /// <summary>
    /// Always starts a new row without querying; the last argument only selects this overload. The
    /// given values replace whatever LoadTemp leaves.
    /// </summary>
    public PWSenseLog(PWModule mod, DateTime date, double temperature, double humidity, bool tmp)
    {
      _module = mod;
      moduleId = mod.Id;
      LogDate = date;
      LoadTemp(mod.Id, date);
      Temperature = temperature;
      Humidity = humidity;
      SetRoom(mod, date);
    }

    #region custom
    /// <summary>
    /// A positive RoomId is kept. Otherwise a date at or after the module's RoomLinkDate takes its
    /// current room, and an earlier date takes the first room related at that date, or 0 when there
    /// is none.
    /// </summary>
    public void SetRoom(PWModule mod, DateTime date)
    {
      if (RoomId > 0)
      {
        return;
      }
      if (date >= mod.RoomLinkDate)
      {
        RoomId = mod.RoomId;
      }
      else
      {
        List<int> ids = mod.GetRelatedIds(typeof(PWRoom), date);
        RoomId = ids.Count > 0 ? ids[0] : 0;
      }
    }
    #endregion
    #endregion

    #region public propertys
    /// <summary>
    /// Loaded lazily, and loaded again whenever moduleId no longer matches the cached module's Id.
    /// </summary>
    public PWModule Module
    {
      get { if (_module == null || _module.Id != moduleId) {_module = PWModule.Get(moduleId);} return _module; }
    }
    #endregion

    // Methods
    public Hashtable Load(int id, DateTime date) {
      return Load(_tablename, id, date);
    }
    /// <summary>
    /// Queries nothing: it marks the object as new and resets both tables, so the next Store
    /// inserts.
    /// </summary>
    public Hashtable LoadTemp(int id, DateTime date)
    {
      _newRow = true;
      data = new Hashtable();
      updatedData = new Hashtable();
      return data;
    }
    /// <summary>
    /// Looks up the row by ModuleID and LogDate. If found, _init overwrites the fields from it; if
    /// not, the object is marked new. updatedData is reset either way, so only Set calls made after
    /// the load count as changes.
    /// </summary>
    public Hashtable Load(string tbl, int id, DateTime date)
    {
      data = PWDBObject.FetchRow(string.Format("SELECT * FROM [{0}] WHERE [ModuleID]={1} AND [LogDate]={2}", tbl, id, PWDBObject.ToSQLDateTime(date)));
      _newRow = (data == null);
      if (_newRow)
      {
        data = new Hashtable();
      }
      else
      {
        _init(data);
      }
      updatedData = new Hashtable();
      return data; 
    }
    public void Store(PWModule module) 
    {
      Store(_tablename, module);
    }
    public void StoreTemp(PWModule module)
    {
      Store(_tmptablename, module);
    }
    /// <summary>
    /// Writes all fields through Set, then inserts a new row or updates the existing one by
    /// ModuleID and LogDate. The room is resolved again first, so a row stored without a room can
    /// still get one.
    /// </summary>
    public void Store(string tbl, PWModule mod) 
    {
      AssertTableName();
      _module = mod;
      moduleId = mod.Id;
      if (moduleId == 0)
      {
        PWDBObject.dbgWrite("Data not assigned to module!");
      }
      SetRoom(mod, LogDate);
      Set("ModuleID", moduleId);
      Set("RoomID", RoomId);
      Set("LogDate", LogDate);
      Set("Temperature", Temperature);
      Set("Humidity", Humidity);
      Set("ChangedDate", DateTime.Now);
      string sql;
      // Clearing _newRow after the insert makes a second Store on the same object update instead
      // of inserting twice.
      if (_newRow)
      {
        sql = PWDBObject.BuildInsert(tbl, updatedData);
        _newRow = false;
      }
      else
      {
        // An existing row with nothing recorded in updatedData issues no query and also skips the
        // cleanup below.
        if (updatedData.Count == 0)
        {
          return;
        }
        string wherekeys = string.Format("[ModuleID]={0} AND [LogDate]={1}", moduleId, PWDBObject.ToSQLDateTime(LogDate));
        sql = PWDBObject.BuildUpdate(tbl, updatedData, wherekeys);
      }
      PWDBObject.ExecuteQuery(sql);

      // store only in temptable requires to remove old entries after a while - every x-th interval
      // clean up temp log where datetime is smaller than the just updated one
      if (tbl != _tmptablename && mod.InfoCount % 5 == 0)
      {
        sql = string.Format("DELETE FROM [{0}] WHERE [ModuleID]={1} AND [LogDate]<={2}", _tmptablename, moduleId, PWDBObject.ToSQLDateTime(LogDate));
        PWDBObject.ExecuteQuery(sql);
      }
    }
    /// <summary>Get averaged data per interval, completed with newer entries from the temporary table.</summary>
    /// <param name="mods">Modules to get the data for</param>
    /// <param name="startdate">Start</param>
    /// <param name="enddate">End</param>
    /// <param name="interval">Interval in minutes</param>
    /// <returns>Rows with ld, tem and hum</returns>
    public static List<Hashtable> GetData(IList<PWModule> mods, DateTime startdate, DateTime enddate, int interval)
    {
      // The main table is read first. The temp table is then read only from the last main slot on,
      // and MergeData keeps just the temp slots strictly later than it. ld may come back as text,
      // as SQLite's DateTime() returns text, so it is parsed when it is not a DateTime.
      List<Hashtable> listdata = GetData(_tablename, mods, startdate, enddate, interval);
      Hashtable row;
      if (listdata.Count > 0)
      {
        row = listdata[listdata.Count - 1];
        startdate = row["ld"] is DateTime ? (DateTime)row["ld"] : DateTime.Parse(row["ld"].ToString());
      }
      List<Hashtable> listtempdata = GetData(_tmptablename, mods, startdate, enddate, interval);
      return MergeData(listdata, listtempdata);
    }
    public static List<Hashtable> GetData(IList<PWRoom> rooms, DateTime startdate, DateTime enddate, int interval)
    {
      List<Hashtable> listdata = GetData(_tablename, rooms, startdate, enddate, interval);
      Hashtable row;
      if (listdata.Count > 0)
      {
        row = listdata[listdata.Count - 1];
        startdate = row["ld"] is DateTime ? (DateTime)row["ld"] : DateTime.Parse(row["ld"].ToString());
      }
      List<Hashtable> listtempdata = GetData(_tmptablename, rooms, startdate, enddate, interval);
      return MergeData(listdata, listtempdata);
    }
    /// <summary>
    /// Returns the other list unchanged when either list is empty. Otherwise it appends to data
    /// itself and returns it. For example, with a last main slot of 12:00 and temp slots at 12:00
    /// and 12:15, only 12:15 is added.
    /// </summary>
    public static List<Hashtable> MergeData(List<Hashtable> data, List<Hashtable> tempdata)
    {
      if (tempdata.Count == 0)
      {
        return data;
      }
      if (data.Count == 0)
      {
        return tempdata;
      }
      Hashtable row = data[data.Count - 1];
      DateTime logdate = row["ld"] is DateTime ? (DateTime)row["ld"] : DateTime.Parse(row["ld"].ToString());
      DateTime tempdate;
      foreach (Hashtable temprow in tempdata)
      {
        tempdate = temprow["ld"] is DateTime ? (DateTime)temprow["ld"] : DateTime.Parse(temprow["ld"].ToString());
        if (tempdate > logdate)
        {
          data.Add(temprow);
        }
      }
      return data;
    }
    public static List<Hashtable> GetData(string tbl, IList<PWModule> mods, DateTime startdate, DateTime enddate, int interval)
    {
      // Returns an empty list for no modules or a reversed range, so the id list below is never
      // empty.
      if (mods == null || mods.Count == 0 || startdate > enddate)
      {
        return new List<Hashtable>(0);
      }

      // Build comma separated list of all ids
      StringBuilder sb = new StringBuilder();
      foreach (PWModule mod in mods)
      {
        sb.Append(",").Append(mod.Id.ToString());
      }
      // Every id was prefixed with a comma, so dropping the first character leaves a list such as
      // "3,7,9".
      sb.Remove(0, 1);

      string whr = string.Format("[ModuleID] IN ({0}) AND {1}", sb.ToString(), PWDBObject.SQLBetweenDates("LogDate", startdate, enddate));
      return GetData(tbl, whr, interval);
    }
    public static List<Hashtable> GetData(string tbl, IList<PWRoom> rooms, DateTime startdate, DateTime enddate, int interval)
    {
      // Same guard as the module overload, here keyed on RoomID.
      if (rooms == null || rooms.Count == 0 || startdate > enddate)
      {
        return new List<Hashtable>(0);
      }

      // Build comma separated list of all ids
      StringBuilder sb = new StringBuilder();
      foreach (PWRoom room in rooms)
      {
        sb.Append(",").Append(room.Id.ToString());
      }
      sb.Remove(0, 1);

      string whr = string.Format("[RoomID] IN ({0}) AND {1}", sb.ToString(), PWDBObject.SQLBetweenDates("LogDate", startdate, enddate));
      return GetData(tbl, whr, interval);
    }

    /// <summary>
    /// Averages rows per slot of interval minutes, rounded to the nearest slot boundary, and
    /// returns columns ld, tem and hum, each average rounded to one decimal.
    /// </summary>
    public static List<Hashtable> GetData(string tbl, string whr, int interval)
    {
      // easy sqlite, but generic code
      string datefield = PWDBObject.IsSqlite
        ? string.Format("DateTime(Round(strftime('%s',[LogDate])/{0}.0)*{0},'unixepoch')", interval * 60)
        : string.Format("DATEADD('n',ROUND(DATEDIFF('n',{1},[LogDate])/{0})*{0},{1})", interval, PWDBObject.ToSQLDate(Constant.VALNELIX_MINDATE));
      string sql = string.Format("SELECT {0} AS ld, Round(AVG([Temperature]),1) AS tem, Round(AVG([Humidity]),1) AS hum FROM [{1}] WHERE {2} GROUP BY {0} ORDER BY {0}", datefield, tbl, whr);
      return PWDBObject.FetchList(sql);
    }


    /// <summary>
    /// Start moves to midnight, and the end is pushed one day forward less a minute, so an end at
    /// 00:00 covers that whole day up to 23:59. For the sub-week resolutions, the enum's numeric
    /// value is used as the slot length in minutes. Any other resolution returns null.
    /// </summary>
    public static PWFormattedEnvironmentDataList FormatData(IList<Hashtable> list, DateTime from, DateTime until, PWEnum.LogPeriodType resolution, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype)
    {
      DateTime from2 = from.Date;
      DateTime until2 = until.AddDays(1.0).AddMinutes(-1.0);
      switch (resolution)
      {
        case PWEnum.LogPeriodType.FiveMinutes:
        case PWEnum.LogPeriodType.FifteenMinutes:
        case PWEnum.LogPeriodType.HalfHour:
        case PWEnum.LogPeriodType.Hour:
        case PWEnum.LogPeriodType.Day:
          return FormatDataPerInterval(list, from2, until2, vtype, dtype, (int)resolution);
        case PWEnum.LogPeriodType.Week:
          PWFormattedEnvironmentDataList result = FormatDataPerWeek(list, from2, until2, vtype, dtype);
          result.resolution = resolution;
          return result;
        default:
          return null;
      }
    }

    /// <summary>
    /// A NaN slot is only appended to the list, to keep its place. Real values update the extremes,
    /// the first and last dates and datacount, so later averages count only real data.
    /// </summary>
    public static void AddToList(PWFormattedEnvironmentDataList info, PWFormattedEnvironmentData data)
    {
      if (data == null)
      {
        return;
      }
      if (double.IsNaN(data.temperature) || double.IsNaN(data.humidity))
      {
        // Empty slots only hold their place: no extremes, sums or count.
        info.list.Add(data);
        return;
      }
      {
        info.maxvalue = Math.Max(info.maxvalue, data.temperature);
        info.minvalue = Math.Min(info.minvalue, data.temperature);
        if (data.temperature < info.mintemperature)
        {
          info.mintemperature = data.temperature;
        }
        if (data.temperature > info.maxtemperature)
        {
          info.maxtemperature = data.temperature;
        }
        if (data.humidity < info.minhumidity)
        {
          info.minhumidity = data.humidity;
        }
        if (data.humidity > info.maxhumidity)
        {
          info.maxhumidity = data.humidity;
        }
      }
      // Sums are only totalled in statistics view; the callers divide them by datacount at the
      // end.
      if (info.viewtype == PWEnum.LogViewType.Statistics)
      {
        info.averagetemperature += data.temperature;
        info.averagehumidity += data.humidity;
      }
      if (data.logdate < info.firstdate)
      {
        info.firstdate = data.logdate;
      }
      if (data.logdate > info.lastdate)
      {
        info.lastdate = data.logdate;
      }
      info.list.Add(data);
      info.datacount++;
    }

    /// <summary>
    /// Builds one entry per week, stepping by the Week enum value in minutes. Weeks without data
    /// are filled in before, between and after the rows.
    /// </summary>
    public static PWFormattedEnvironmentDataList FormatDataPerWeek(IList<Hashtable> list, DateTime from, DateTime until, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype)
    {
      int interval = (int)PWEnum.LogPeriodType.Week;
      PWFormattedEnvironmentDataList result = new PWFormattedEnvironmentDataList(dtype, 10);
      DateTime weekStart = from.Date;
      // Steps back until the day is not later in the week than the culture's first day. For
      // example, with Monday as first day, a Thursday start moves back three days to Monday.
      for (; weekStart.DayOfWeek > CultureInfo.CurrentUICulture.DateTimeFormat.FirstDayOfWeek; weekStart = weekStart.AddDays(-1.0))
      {
      }
      result.firstdate = weekStart;
      result.lastdate = until;
      result.viewtype = vtype;
      result.interval = interval;

      DateTime _curdate = result.firstdate;
      DateTime logdate;

      // first fill empty weeks up to the first row
      int firstweek = PWFormat.WeekNumber(_curdate);
      // Only the first row is examined (the loop breaks), to add the weeks that lie before it.
      foreach (Hashtable row in list)
      {
        logdate = row["ld"] is DateTime ? (DateTime)row["ld"] : DateTime.Parse(row["ld"].ToString());
        int logweek = PWFormat.WeekNumber(logdate);
        while (logweek > firstweek)
        {
          PWFormattedEnvironmentData kdata2 = new PWFormattedEnvironmentData(dtype, firstweek);
          kdata2.logdate = _curdate;
          AddToList(result, kdata2);
          _curdate = _curdate.AddMinutes(interval);
          firstweek = PWFormat.WeekNumber(_curdate);
        }
        break;
      }

      // all rows
      foreach (Hashtable row in list)
      {
        logdate = row["ld"] is DateTime ? (DateTime)row["ld"] : DateTime.Parse(row["ld"].ToString());
        int logweek = PWFormat.WeekNumber(logdate);
        int lastweek = PWFormat.WeekNumber(_curdate);
        // Fills the weeks between the previous entry and this row. After the row is added, the
        // date moves one interval past it.
        while (logweek > lastweek)
        {
          PWFormattedEnvironmentData kdata2 = new PWFormattedEnvironmentData(dtype, lastweek);
          kdata2.logdate = _curdate;
          AddToList(result, kdata2);
          _curdate = _curdate.AddMinutes(interval);
          lastweek = PWFormat.WeekNumber(_curdate);
        }
        // ok
        PWFormattedEnvironmentData kdata = new PWFormattedEnvironmentData(dtype, logweek);
        kdata.logdate = logdate;
        kdata.temperature = (double)row["tem"];
        kdata.humidity = (double)row["hum"];
        AddToList(result, kdata);
        _curdate = logdate.AddMinutes(interval);
      }

      // final, all days up till the dateto date
      while (_curdate < until)
      {
        PWFormattedEnvironmentData kdata = new PWFormattedEnvironmentData(dtype, PWFormat.WeekNumber(_curdate));
        kdata.logdate = _curdate;
        AddToList(result, kdata);
        _curdate = _curdate.AddMinutes(interval);
      }

      // Sums were totalled only in statistics view, and are divided by the number of real values.
      if (result.datacount > 0)
      {
        result.averagetemperature /= result.datacount;
        result.averagehumidity /= result.datacount;
      }

      return result;
    }

    /// <summary>
    /// Builds a list of slots spaced interval minutes apart from midnight of the start day to the
    /// end, with NaN slots where no row exists. For example, with interval 60 and rows at 02:00 and
    /// 05:00, the list is NaN at 00:00 and 01:00, the 02:00 row, NaN at 03:00 and 04:00, the 05:00
    /// row, then NaN from 06:00 to 23:00 for an end of 23:59.
    /// </summary>
    public static PWFormattedEnvironmentDataList FormatDataPerInterval(IList<Hashtable> list, DateTime from, DateTime until, PWEnum.LogViewType vtype, PWEnum.LogDataType dtype, int interval)
    {
      PWFormattedEnvironmentDataList result = new PWFormattedEnvironmentDataList(dtype, 10);
      result.firstdate = from.Date;
      result.lastdate = until;
      result.viewtype = vtype;
      result.interval = interval;

      DateTime _curdate = result.firstdate;
      DateTime logdate;
      PWFormattedEnvironmentData kdata;
      PWFormattedEnvironmentData kdata2;

      // first fill empty slots down from firstdate
      foreach (Hashtable row in list)
      {
        logdate = row["ld"] is DateTime ? (DateTime)row["ld"] : DateTime.Parse(row["ld"].ToString());
        while (logdate > _curdate) // fill with empty slots till the first slot up to logdate 
        {
          kdata2 = new PWFormattedEnvironmentData(dtype, _curdate);
          kdata2.temperature = double.NaN;
          kdata2.humidity = double.NaN;
          AddToList(result, kdata2);
          _curdate = _curdate.AddMinutes(interval);
        }
        break;
      }

      // all rows
      foreach (Hashtable row in list)
      {
        logdate = row["ld"] is DateTime ? (DateTime)row["ld"] : DateTime.Parse(row["ld"].ToString());
        kdata = new PWFormattedEnvironmentData(dtype, logdate);
        kdata.temperature = (double)row["tem"];
        kdata.humidity = (double)row["hum"];

        // Fills the gap between the previous slot and this row. The next slot then starts one
        // interval after the row's own date.
        if (logdate > _curdate)
        {
          while (logdate > _curdate)
          {
            kdata2 = new PWFormattedEnvironmentData(dtype, _curdate);
            kdata2.temperature = double.NaN;
            kdata2.humidity = double.NaN;
            AddToList(result, kdata2);
            _curdate = _curdate.AddMinutes(interval);
          }
        }

        if (logdate < result.firstdate)
        {
          result.firstdate = logdate;
        }
        if (logdate > result.lastdate)
        {
          result.lastdate = logdate;
        }

        AddToList(result, kdata);        
        _curdate = logdate.AddMinutes(interval);        
      }

      // final, all days up till the dateto date
      while (_curdate < until)
      {
        kdata2 = new PWFormattedEnvironmentData(dtype, _curdate);
        kdata2.temperature = double.NaN;
        kdata2.humidity = double.NaN;
        result.list.Add(kdata2);
        _curdate = _curdate.AddMinutes(interval);
      }

      // As in the week version, the sums are divided by the count of real values.
      if (result.datacount > 0)
      {
        result.averagetemperature /= result.datacount;
        result.averagehumidity /= result.datacount;
      }

      return result;
    }
    /// <summary>Min and Max in one result (not the same as the first database entry).</summary> 
    public static DateTime[] GetLogPeriod()
    {
      // Only dates from VALNELIX_MINDATE up to now are considered. With no row found, it returns
      // Now and Today. A minimum or maximum not after VALNELIX_MINDATE is replaced by Today.
      string sql = string.Format("SELECT MIN([LogDate]) AS [min], MAX([LogDate]) AS [max] FROM [{0}] WHERE [Logdate] BETWEEN {1} AND {2}",
        _tablename, PWDBObject.ToSQLDate(Constant.VALNELIX_MINDATE), PWDBObject.SQLNow);
      Hashtable result = PWDBObject.FetchRow(sql);
      if (result == null)
        return new[] {DateTime.Now, DateTime.Today};
      return new[] {
        (DateTime)result["min"] > Constant.VALNELIX_MINDATE ? (DateTime)result["min"] : DateTime.Today, 
        (DateTime)result["max"] > Constant.VALNELIX_MINDATE ? (DateTime)result["max"] : DateTime.Today
      };
    }
  }
}
