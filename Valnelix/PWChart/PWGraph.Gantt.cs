using System;
using System.Collections.Generic;
using Valnelix.Util;
using ChartDirector;


namespace Valnelix.PWChart
{
    /// <summary>
    /// The on/off (movement) chart of PWGraph
    /// </summary>
    public static partial class PWGraph
    {
        /// <summary>
        /// Builds the on/off chart: one row per name of the list, with a bar for every period from
        /// ondate to offdate, on a time axis over the whole days from firstdate to lastdate. A
        /// period's special value (0 = on, 1 = stuck ON, 2 = stuck OFF) picks its colour and the
        /// legend text at the same position, e.g. "On", "Presumed on", "No data yet".
        /// </summary>
        public static XYChart CreateGantt(PWFormattedOnOffDataList list, int width, int height,
            bool showlegend, Dictionary<string, int> colorscheme)
        {
            colorscheme = ConvertColorScheme(colorscheme);

            if (list == null)
            {
                list = _nullonoffdatalist;
                list.lastdate = list.firstdate = DateTime.Now;
            }
            // A list without rows still gets one empty row, so the time axis is drawn.
            SortedDictionary<string, List<PWFormattedOnOffData>> rows = list.list;
            if (rows.Count == 0)
            {
                rows = new SortedDictionary<string, List<PWFormattedOnOffData>>();
                rows[""] = new List<PWFormattedOnOffData>();
                rows[""].Add(_nullonoffdata);
            }

            // The span runs from the start of the first day to the end of the last day. A list
            // that never got its dates (first after last) shows today.
            DateTime from = list.firstdate <= list.lastdate ? list.firstdate.Date : DateTime.Today;
            DateTime until = list.firstdate <= list.lastdate ? list.lastdate.Date.AddDays(1) : from.AddDays(1);
            double hours = (until - from).TotalHours;

            // Periods per row in hours from the start, clipped to the span and kept in date order.
            int n = rows.Count;
            string[] labels = new string[n];
            List<double[]>[] periods = new List<double[]>[n];
            int range = 0, maxperiods = 0, r = 0;
            foreach (KeyValuePair<string, List<PWFormattedOnOffData>> row in rows)
            {
                labels[r] = row.Key;
                foreach (string line in row.Key.Split('\n'))
                    range = Math.Max(range, line.Length);
                List<PWFormattedOnOffData> items = new List<PWFormattedOnOffData>(row.Value);
                items.Sort(delegate(PWFormattedOnOffData a, PWFormattedOnOffData b) { return a.ondate.CompareTo(b.ondate); });
                periods[r] = new List<double[]>(items.Count);
                double last = 0;
                foreach (PWFormattedOnOffData item in items)
                {
                    // Overlapping periods start where the previous one ended.
                    double on = Math.Max(last, Math.Max(0, (item.ondate - from).TotalHours));
                    double off = Math.Min(hours, (item.offdate - from).TotalHours);
                    if (off <= on)
                        continue;
                    periods[r].Add(new double[] { on, off, Math.Min(2, Math.Max(0, item.special)) });
                    last = off;
                }
                maxperiods = Math.Max(maxperiods, periods[r].Count);
                r++;
            }

            int x_margin = Math.Min(width / 3, Math.Max(60, range * 6 + 10));
            int y_margin = string.IsNullOrEmpty(list.title) ? 10 : 30;
            int pwidth = width - (x_margin + 20);
            int pheight = height - y_margin - (showlegend ? 40 : 20) - 20;

            // Time labels: the smallest step that leaves 40 px per time label or 70 px per day
            // label. Within a day, the first label of each day shows the date instead of the time,
            // and the end of the span is left bare so its date doesn't run into the last time.
            int[] steps = { 1, 2, 3, 4, 6, 12, 24, 48, 72, 168, 336, 672, 1344 };
            int step = steps[steps.Length - 1];
            foreach (int s in steps)
            {
                if (pwidth * s / hours >= (s < 24 ? 40 : 70))
                {
                    step = s;
                    break;
                }
            }
            int count = (int)Math.Ceiling(hours / step);
            string[] timelabels = new string[count + 1];
            for (int i = 0; i <= count; i++)
            {
                DateTime dt = from.AddHours(i * step);
                timelabels[i] = step < 24 && i == count
                    ? ""
                    : step < 24 && dt.TimeOfDay.Ticks != 0
                    ? dt.ToString("HH:mm")
                    : step < 24
                    ? string.Format("{0:00} {1}", dt.Day, _monthNameList[dt.Month - 1])
                    : string.Format("{0} {1:00} {2}", _dayNameList[(int)dt.DayOfWeek], dt.Day, _monthNameList[dt.Month - 1]);
            }

            // On = occupation colour, presumed on = the same mixed half with white, no data =
            // grid colour.
            int[] colors = new int[] {
                colorscheme["occupation"],
                ((colorscheme["occupation"] & 0xFEFEFE) >> 1) + 0x7F7F7F,
                colorscheme["grid"] };

            // Create a XYChart object
            XYChart c = new XYChart(width, height);
            InitLanguage(c);
            c.swapXY(true);

            // transparent colors
            int backgroundcolor = colorscheme["background"];
            if (backgroundcolor == -0x1000000 || backgroundcolor > 0xffffff)
            {
                backgroundcolor = 0xfffffe;
                c.setTransparentColor(backgroundcolor);
            }
            c.setBackground(backgroundcolor);

            // Set the plotarea at (x_margin, y_margin) with transparent background
            c.setPlotArea(x_margin, y_margin, pwidth, pheight, -1, -1, colorscheme["edge"], colorscheme["grid"]);
            c.setBorder(colorscheme["border"]);

            // Add a title box using 10 pts Tahoma Bold font
            if (!string.IsNullOrEmpty(list.title))
                c.addTitle(list.title, "Tahoma Bold", 10).setMargin(7);

            // Add a legend box below the plot area. Set the background and border color to
            // transparent.
            if (showlegend)
            {
                LegendBox b = c.addLegend(x_margin, height - (y_margin - 2), false);
                b.setBackground(Chart.Transparent, Chart.Transparent);
                b.setFontColor(colorscheme["labels"]);
            }

            // Names down the side, time along the bottom
            Axis xax = c.xAxis();
            xax.setLabels(labels);
            xax.setLabelStyle("Tahoma", 8, colorscheme["labels"]);
            Axis ax = c.yAxis();
            ax.setLinearScale(0, count * step, timelabels);
            ax.setLabelStyle("Tahoma", 8, colorscheme["labels"]);

            // The bars are stacked: for every k-th period of the rows a transparent gap up to its
            // start, then its length in the data set of its colour. Only the first data set of
            // each colour is named, so the legend shows each text once.
            BarLayer layer = c.addBarLayer2(Chart.Stack, 0);
            layer.setBarWidth(Math.Max(1, (int)(pheight / n * 0.6)));
            for (int k = 0; k < Math.Max(1, maxperiods); k++)
            {
                double[] gap = new double[n];
                double[][] on = new double[][] { new double[n], new double[n], new double[n] };
                for (r = 0; r < n; r++)
                {
                    if (k >= periods[r].Count)
                        continue;
                    double[] p = periods[r][k];
                    gap[r] = p[0] - (k > 0 ? periods[r][k - 1][1] : 0);
                    on[(int)p[2]][r] = p[1] - p[0];
                }
                layer.addDataSet(gap, Chart.Transparent, null);
                for (int s = 0; s < 3; s++)
                    layer.addDataSet(on[s], colors[s], k == 0 && s < list.legend.Count ? list.legend[s] : null);
            }

            return c;
        }
    }
}
