/*
 * Keeps a static registry of ports keyed by lower-cased name and shows each port as a row in a
 * list view. A port is built either from a StretchInfo or by parsing a connection string into
 * host, address and device, and each constructor registers the new port, replacing any entry with
 * the same key. Get looks ports up, Update queues a port once in UpdateList, and AddToListView
 * fills one row per Info.Name with a cell per named column.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.IO.Remote;
using Valnelix.UI.Controls;

namespace NorlaVan
{
    internal class Port
    {
        /// <summary>
        /// Keys are lower-cased, so lookups through Get ignore case.
        /// </summary>
        public static Dictionary<string, Port> List = new Dictionary<string, Port>();
        public static Queue<Port> UpdateList = new Queue<Port>();

        public StretchInfo Info;
        public string Type;
        /// <summary>
        /// Stays "?" until set elsewhere; shown in the "status" column.
        /// </summary>
        public string Status = "?";

        /// <summary>
        /// Lower-cases the name before the lookup and returns null when nothing is registered under
        /// it.
        /// </summary>
        public static Port Get(string name)
        {
            Port port;
            if (!List.TryGetValue(name.ToLower(), out port))
            {
                return null;
            }
            return port;
        }

        /// <summary>
        /// Besides the lookup, this replaces the stored port's Info with the given one.
        /// </summary>
        public static Port Get(StretchInfo sinfo)
        {
            Port port;
            if (!List.TryGetValue(sinfo.Name.ToLower(), out port))
            {
                return null;
            }
            port.Info = sinfo;
            return port;
        }

        /// <summary>
        /// Registers under the lower-cased Info.Name. Type is always "slp" on this path.
        /// </summary>
        public Port(StretchInfo sinfo)
        {
            Info = sinfo;
            Type = "slp";
            lock (List)
            {
                List.Remove(Info.Name.ToLower());
                List.Add(Info.Name.ToLower(), this);
            }
        }

        public Port(string connectionstring)
        {
            Info = new StretchInfo();
            Type = "slp";
            // The first form is host=address|device; for example "box=gw|ttyU1" gives Host "box",
            // IPAddress "gw" and Device "/dev/ttyU1". It is tried first, so any string with an '='
            // before a '|' lands here.
            Regex regex = new Regex("([^=]+)=([^|]+)\\|(\\w+)");
            Match match = regex.Match(connectionstring);
            if (match.Success)
            {
                Info.Host = match.Groups[1].Value;
                Info.IPAddress = match.Groups[2].Value;
                Info.Device = "/dev/" + match.Groups[3].Value;
            }
            else
            {
                regex = new Regex("ssh:\\/\\/([^@]*)@([^:]*):(\\d*)\\|*(\\w*)");
                match = regex.Match(connectionstring);
                if (match.Success)
                {
                    Info.Host = match.Groups[2].Value;
                    Info.IPAddress = "";
                    if (match.Groups[4].Value.Length > 0)
                    {
                        Info.Device = "/dev/" + match.Groups[4].Value;
                    }
                    else
                    {
                        Info.Device = "/dev/ttyU0";
                    }
                }
                else
                {
                    // Anything that matches neither form is taken as a local COM port name and
                    // stored upper-cased.
                    Type = "COM";
                    Info.Host = "local";
                    Info.IPAddress = "";
                    Info.Device = connectionstring.ToUpper();
                }
            }
            // Name joins host and device, e.g. "box:/dev/ttyU1" or "local:COM3".
            Info.Name = string.Format("{0}:{1}", Info.Host, Info.Device);
            // Ports built from a connection string are keyed by that string in lower case, not by
            // Info.Name. Removing first lets a later port with the same key replace the earlier
            // one instead of throwing.
            lock (List)
            {
                List.Remove(connectionstring.ToLower());
                List.Add(connectionstring.ToLower(), this);
            }
        }

        public void Update()
        {
            // A port is queued at most once, however often Update is called.
            if (!UpdateList.Contains(this))
            {
                UpdateList.Enqueue(this);
            }
        }

        /// <summary>
        /// Unknown column names and any exception yield "". A null field can still come back as
        /// null.
        /// </summary>
        private string SetColumn(string col)
        {
            // Starts as "" so an unmatched column name returns an empty string.
            string value = "";
            try
            {
                switch (col)
                {
                    case "name":
                        value = Info.Name;
                        break;
                    case "address":
                        value = Info.IPAddress;
                        break;
                    case "type":
                        value = Type;
                        break;
                    case "host":
                        value = Info.Host;
                        break;
                    case "device":
                        // The "device" column shows Info.ConnectionString rather than Info.Device.
                        value = Info.ConnectionString;
                        break;
                    case "status":
                        value = Status;
                        break;
                    case "mc":
                        value = Info.MCMac;
                        break;
                    case "nc":
                        value = Info.NCMac;
                        break;
                }
            }
            catch (Exception)
            {
            }
            return value;
        }

        public ListViewItem AddToListView(PWListView lv)
        {
            lock (this)
            {
                ListViewItem item;
                // The icon always uses the Off switch state and varies only with Info.IsInUse. It
                // is applied below only when its key differs from the row's current one.
                string imageKey = Valnelix.Images.Util.MakeStatusIcon(lv.SmallImageList, "type_0", Valnelix.Util.PWEnum.SwitchState.Off, Info.IsInUse);
                // Items are keyed by Info.Name, so repeated calls refresh the existing row instead
                // of adding another.
                if (lv.Items.ContainsKey(Info.Name))
                {
                    item = lv.Items[Info.Name];
                    if (item.ImageKey != imageKey)
                    {
                        item.ImageKey = imageKey;
                    }
                }
                else
                {
                    // Tag holds the port so a selected row leads back to its Port object.
                    item = lv.AddItem((PWClassObject)null, (string)null, Info.Name, imageKey);
                    item.Name = Info.Name;
                    item.Tag = this;
                }
                foreach (ColumnHeader column in item.ListView.Columns)
                {
                    // Column 0 shows the item text itself.
                    if (column.Index != 0)
                    {
                        string text = SetColumn(column.Name);
                        // SetColumn can pass a null field through, and the cell text is set to ""
                        // instead.
                        if (text == null)
                        {
                            text = "";
                        }
                        // Sub-items are named after their column, so a repeated call rewrites the
                        // existing cell rather than adding another.
                        if (item.SubItems.ContainsKey(column.Name))
                        {
                            item.SubItems[column.Name].Text = text;
                        }
                        else
                        {
                            ListViewItem.ListViewSubItem subItem = item.SubItems.Add(text);
                            subItem.Name = column.Name;
                        }
                    }
                }
                return item;
            }
        }
    }
}
