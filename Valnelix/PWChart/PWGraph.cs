/*
 * Builds ChartDirector XY charts from formatted log lists and writes them to image files. The
 * lists hold energy usage and production, costs, emission, climate (temperature and humidity),
 * occupation minutes, or two energy lists to compare. Each Save method deletes the target file,
 * takes one shared lock, completes the colour scheme, calls a Create builder, stamps a footer
 * text, resizes by the zoom factor and writes the image. The Create builders share one pattern.
 * They fall back to a static one-item list when given no data, copy values into arrays with NaN
 * mapped to NoValue, build x labels according to the resolution, size the plot from the margins
 * and label length, scale the y axis and add bar or line layers. All text passes through _T, and
 * the day and month name lists, the default colour scheme and the fallback lists are static state
 * shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Valnelix.Util;
using ChartDirector;


namespace Valnelix.PWChart
{
    /// <summary>
    /// Renders log data series as charts and saves them as images
    /// </summary>
    public static partial class PWGraph
    {
        /// <summary>
        /// Footer text drawn near the bottom-right corner of saved images by the Save methods,
        /// before the zoom resize, so it scales with the image.
        /// </summary>
        private const string PoweredBy = "Powered by Calberix";
        // ChartDirector license keys
        static string[] lics = new string[] {
            "XXXXXXXXX",
            "XXXXXXXXX",
            "XXXXXXXXX",
            "XXXXXXXXX",
            "XXXXXXXXX",
            "XXXXXXXXX",
        };
        /// <summary>
        /// Runs once during type initialisation, after lics is set, because static initializers run
        /// in textual order. It joins the four characters at offsets 2 to 5 of entries 0, 5, 1, 4,
        /// 2 and 3 with hyphens and registers the result with the chart library. Each entry must
        /// have at least six characters, or the Substring call throws and the whole type fails to
        /// initialise.
        /// </summary>
        static string chartlic = Chart.setLicenseCode(lics[0].Substring(2, 4) + "-" + lics[5].Substring(2, 4)
                                                    + "-" + lics[1].Substring(2, 4) + "-" + lics[4].Substring(2, 4)
                                                    + "-" + lics[2].Substring(2, 4) + "-" + lics[3].Substring(2, 4));

        /// <summary>
        /// Sentinel stored in place of NaN so a point is left empty by the chart library. Code that
        /// tracks the axis range tests components against it, or uses Math.Abs(x) &lt; NoValue, so
        /// sums that contain it never stretch the axis.
        /// </summary>
        private static double NoValue = 1.7e308;
        /// <summary>
        /// Fallback data used when a caller passes a null or empty list, so a chart with one empty
        /// slot is still drawn. These instances are shared by every call and filled on first use.
        /// CreateXY and CreateComparativeXY also overwrite the first and last dates of the energy
        /// list each time they use it.
        /// </summary>
        private static PWFormattedLogData _nulldata = new PWFormattedLogData(PWEnum.LogDataType.Energy);
        private static PWFormattedLogDataList _nulldatalist = new PWFormattedLogDataList(PWEnum.LogDataType.Energy, 1);
        private static PWFormattedOnOffData _nullonoffdata = new PWFormattedOnOffData(PWEnum.LogDataType.ID); 
        private static PWFormattedOnOffDataList _nullonoffdatalist = new PWFormattedOnOffDataList(PWEnum.LogDataType.ID, 1); 
        private static PWFormattedEnvironmentData _nullenvironmentdata = new PWFormattedEnvironmentData(PWEnum.LogDataType.Environment); 
        private static PWFormattedEnvironmentDataList _nullenvironmentdatalist = new PWFormattedEnvironmentDataList(PWEnum.LogDataType.Environment, 1); 
        private static PWFormattedMinutesData _nullminutesdata = new PWFormattedMinutesData(PWEnum.LogDataType.Minutes); 
        private static PWFormattedMinutesDataList _nullminutesdatalist = new PWFormattedMinutesDataList(PWEnum.LogDataType.Minutes, 1); 

        /// <summary>
        /// Localisation hook: receives a code such as "{Usage}" or a whole pipe-separated name list
        /// in braces, and returns the text to display.
        /// </summary>
        public delegate string TranslateTextHandler(string code);
        public static event TranslateTextHandler TranslateText;
        /// <summary>
        /// Gives the subscribed handler's result whenever TranslateText has a subscriber, even if
        /// that result is null. With no subscriber it strips one pair of enclosing braces, so
        /// "{Usage}" becomes "Usage" and "{}" becomes an empty string, while text without both
        /// braces comes back unchanged.
        /// </summary>
        private static string _T(string code)
        {
            if (TranslateText != null) return TranslateText(code);
            if (code.StartsWith("{") && code.EndsWith("}")) return code.Substring(1, code.Length-2);
            return code;
        }

        // The maximum value can be chosen to be the first multiple of 1,2, or 5 times power of
        // 10 exceeding the cutoff value. For example if factor is 3.7, 5 will be chosen instead
        // of 10 of 3.7.
        private static double GetMaxY(double factor, double max)
        {
            max *= factor;
            double l = Math.Ceiling(Math.Log10(max));
            // For max = 0 the logarithm is negative infinity. The infinite powers then collapse a
            // to 0, and the next check turns that into 10, so an all-zero series gets an axis of 0
            // to 10.
            double a = double.IsInfinity(l)? 1 : max;
            a = Math.Ceiling(5 * a * Math.Pow(10, -l)) / 5; // round to 200 or 500
            if (a > 0.3 && a < 0.5) a = 0.5;
            else if (a > 0.5) a = 1;
            a *= Math.Pow(10, l);
            // With a unit scale above 1, results below 10 are raised to 10. For example factor
            // 1000 and max 0.003 scale to 3 and round to 5, but the method returns 10.
            if (a == 0 || (factor > 1 && a < 10)) a = 10;
            return a;
        }

        /// <summary>
        /// Returns a new array holding the first newlength elements. newlength must not exceed
        /// arr.Length, or indexing throws IndexOutOfRangeException.
        /// </summary>
        public static double[] Trim(double[] arr, int newlength)
        {
            double[] ret = new double[newlength];
            for (int i = 0; i < newlength; i++)
            {
                 ret[i] = arr[i];
            }
            return ret;
        }
        
        /// <summary>
        /// String version of the same prefix copy, used for the x-axis label arrays. The same
        /// length rule applies.
        /// </summary>
        public static string[] Trim(string[] arr, int newlength)
        {
            string[] ret = new string[newlength];
            for (int i = 0; i < newlength; i++)
            {
                ret[i] = arr[i];
            }
            return ret;
        }

        /// <summary>
        /// Sunday comes first, so the labels can index this list by (int)DayOfWeek. Months are
        /// indexed by Month - 1, so any translation must keep 7 and 12 pipe-separated entries in
        /// this order.
        /// </summary>
        public static string _dayNames = "Sun|Mon|Tue|Wed|Thu|Fri|Sat"; // "day1|day2|...|dayn"
        public static string _monthNames = "Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec"; // "month1|month2|...|month12"
        /// <summary>
        /// These hold the English defaults until InitLanguage replaces them with translated lists.
        /// </summary>
        public static string[] _dayNameList = _dayNames.Split('|');
        public static string[] _monthNameList = _monthNames.Split('|');

        /// <summary>
        /// Wraps each whole pipe-separated list in braces so _T looks it up as one code, then
        /// splits the result. With a chart it also hands the names to ChartDirector for date
        /// formatting. ConvertColorScheme calls it with null, so every Create and Save call
        /// refreshes the static lists before labels are built.
        /// </summary>
        public static void InitLanguage(BaseChart chart)
        {
            _dayNameList = _T("{" + _dayNames + "}").Split('|');
            _monthNameList = _T("{" + _monthNames + "}").Split('|');

            if (chart != null)
            {
                chart.setWeekDayNames(_dayNameList);
                chart.setMonthNames(_monthNameList);
            }
        }
        /// <summary>
        /// Stays null until the first ConvertColorScheme call fills it, so DefaultColorScheme
        /// returns null before any chart has been built.
        /// </summary>
        private static Dictionary<string, int> _defaultColorScheme = null;

        /// <summary>
        /// Exposes the live static dictionary. Changes made through it alter the defaults used for
        /// every later chart.
        /// </summary>
        public static System.Collections.Generic.IDictionary<string, int> DefaultColorScheme
        {
            get { return _defaultColorScheme; }
        }

        /// <summary>
        /// Completes a caller's scheme from the defaults and maps -1 to -0x1000000, the library's
        /// transparent value. A non-null argument is modified in place and returned. For example,
        /// {"usage": 0x0000FF, "border": -1} keeps usage, turns border into -0x1000000 and gains
        /// the other twelve default keys. Only default keys are mapped, so an extra "logo" entry of
        /// -1 stays -1. Running it twice, as Save and Create both do, gives the same result.
        /// </summary>
        internal static Dictionary<string, int> ConvertColorScheme(Dictionary<string, int> colorscheme)
        {
            InitLanguage(null);
            
            // The fourteen defaults are built once and reused. A -1 among them marks a transparent
            // part such as the edge or border.
            if (_defaultColorScheme == null)
            {
                _defaultColorScheme = new Dictionary<string, int>(10);
                _defaultColorScheme["background"] = 0xFFFFFF;
                _defaultColorScheme["edge"] = -1;
                _defaultColorScheme["border"] = -1;
                _defaultColorScheme["grid"] = 0xD0D0D0;
                _defaultColorScheme["labels"] = 0;
                _defaultColorScheme["usage"] = 0xA42221;
                _defaultColorScheme["production"] = 0x8DC78F;
                _defaultColorScheme["peakusage"] = 0xF15A22;
                _defaultColorScheme["peakproduction"] = 0x9BFF97;
                _defaultColorScheme["totalusage"] = 0x800000;
                _defaultColorScheme["totalproduction"] = 0x008000;
                _defaultColorScheme["temperature"] = 0x800000;
                _defaultColorScheme["humidity"] = 0x000080;
                _defaultColorScheme["occupation"] = 0x008080;
            }
            if (colorscheme == null)
                colorscheme = new Dictionary<string, int>(_defaultColorScheme);
            foreach (KeyValuePair<string, int> c in _defaultColorScheme)
            {
                if (!colorscheme.ContainsKey(c.Key))
                    colorscheme[c.Key] = c.Value;
                // Also catches -1 values the caller supplied for known keys, not just defaults
                // copied in on this pass.
                if (colorscheme[c.Key] == -1) colorscheme[c.Key] = -0x1000000;
            }
            return colorscheme;
        }

        /// <summary>
        /// Writes the usage and production chart to path. It returns false when PWFile.Delete(path)
        /// reports failure or when anything throws, including chart construction, and true after
        /// outImage completes. The static lock keeps chart creation, the shared static state and
        /// the file write of one call from interleaving with another Save call.
        /// </summary>
        public static bool SaveXYGraph(string path, PWFormattedLogDataList list, int width, int height,
            bool showlegend, double zoom, Dictionary<string, int> colorscheme)
        {
            try
            {
                if (PWFile.Delete(path))
                    lock (_pnglock)
                    {
                        colorscheme = ConvertColorScheme(colorscheme);
                        XYChart graph = CreateXY(list, width, height, showlegend, colorscheme);
                        DrawArea gd = graph.makeChart();
                        // Add a fast reresize as interpolation is not implemented in chartdirector dotnet version
                        int logocolor = colorscheme.ContainsKey("logo") ? colorscheme["logo"] : colorscheme["grid"];
                        // -1 - 0xffffff equals -0x1000000, the converted transparent value. So the
                        // footer is skipped when the chosen colour is either the raw -1 or
                        // transparent.
                        if (logocolor != -1 && logocolor != -1 - 0xffffff)
                        {
                            // Narrow images get a 7 pt footer 100 px from the right edge, wider
                            // ones a 10 pt footer 150 px in.
                            if (width < 300)
                                gd.text(PoweredBy, "Arial Italic", 7f, width - 100, height - 12, logocolor);
                            else
                                gd.text(PoweredBy, "Arial Italic", 10f, width - 150, height - 17, logocolor);
                        }
                        // Scales the finished image. For example 600x400 at zoom 1.5 becomes
                        // 900x600, and the footer drawn above is scaled with it.
                        gd.resize((int)Math.Round(width * zoom), (int)Math.Round(height * zoom), Chart.QuadraticFilter);
                        gd.outImage(path);
                    }
                else
                    return false;

            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same save sequence as SaveXYGraph, but the chart comes from CreateComparativeXY with two
        /// lists.
        /// </summary>
        public static bool SaveComparativeXY(string path, PWFormattedLogDataList alist, PWFormattedLogDataList clist, int width, int height,
            bool showlegend, double zoom, Dictionary<string, int> colorscheme)
        {
            try
            {
                if (PWFile.Delete(path))
                    lock (_pnglock)
                    {
                        colorscheme = ConvertColorScheme(colorscheme);
                        XYChart graph = CreateComparativeXY(alist, clist, width, height, showlegend, colorscheme);
                        DrawArea gd = graph.makeChart();
                        // Add a fast reresize as interpolation is not implemented in chartdirector dotnet version
                        int logocolor = colorscheme.ContainsKey("logo") ? colorscheme["logo"] : colorscheme["grid"];
                        if (logocolor != -1 && logocolor != -1 - 0xffffff)
                        {
                            if (width < 300)
                                gd.text(PoweredBy, "Arial Italic", 7f, width - 100, height - 12, logocolor);
                            else
                                gd.text(PoweredBy, "Arial Italic", 10f, width - 150, height - 17, logocolor);
                        }
                        gd.resize((int)Math.Round(width * zoom), (int)Math.Round(height * zoom), Chart.QuadraticFilter);
                        gd.outImage(path);
                    }
                else
                    return false;

            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same save sequence for environment data, using the two-axis climate chart.
        /// </summary>
        public static bool SaveClimateXYGraph(string path, PWFormattedEnvironmentDataList list, int width, int height,
            bool showlegend, double zoom, Dictionary<string, int> colorscheme)
        {
            try
            {
                if (PWFile.Delete(path))
                    lock (_pnglock)
                    {
                        colorscheme = ConvertColorScheme(colorscheme);
                        XYChart graph = CreateClimateXY(list, width, height, showlegend, colorscheme);
                        DrawArea gd = graph.makeChart();
                        // Add a fast reresize as interpolation is not implemented in chartdirector dotnet version
                        int logocolor = colorscheme.ContainsKey("logo") ? colorscheme["logo"] : colorscheme["grid"];
                        if (logocolor != -1 && logocolor != -1 - 0xffffff)
                        {
                            if (width < 300)
                                gd.text(PoweredBy, "Arial Italic", 7f, width - 100, height - 12, logocolor);
                            else
                                gd.text(PoweredBy, "Arial Italic", 10f, width - 150, height - 17, logocolor);
                        }
                        gd.resize((int)Math.Round(width * zoom), (int)Math.Round(height * zoom), Chart.QuadraticFilter);
                        gd.outImage(path);
                    }
                else
                    return false;

            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same save sequence for on/off data, drawn by CreateGantt.
        /// </summary>
        public static bool SaveCreateGantt(string path, PWFormattedOnOffDataList list, int width, int height,
    bool showlegend, double zoom, Dictionary<string, int> colorscheme)
        {
            try
            {
                if (PWFile.Delete(path))
                    lock (_pnglock)
                    {
                        colorscheme = ConvertColorScheme(colorscheme);
                        XYChart graph = CreateGantt(list, width, height, showlegend, colorscheme);
                        DrawArea gd = graph.makeChart();
                        // Add a fast reresize as interpolation is not implemented in chartdirector dotnet version
                        int logocolor = colorscheme.ContainsKey("logo") ? colorscheme["logo"] : colorscheme["grid"];
                        if (logocolor != -1 && logocolor != -1 - 0xffffff)
                        {
                            if (width < 300)
                                gd.text(PoweredBy, "Arial Italic", 7f, width - 100, height - 12, logocolor);
                            else
                                gd.text(PoweredBy, "Arial Italic", 10f, width - 150, height - 17, logocolor);
                        }
                        gd.resize((int)Math.Round(width * zoom), (int)Math.Round(height * zoom), Chart.QuadraticFilter);
                        gd.outImage(path);
                    }
                else
                    return false;

            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// For the fixed-length periods the enum's integer value is added as minutes, so those
        /// members must equal their length in minutes. Month and Year use calendar arithmetic;
        /// AddMonths clamps the day, so 31 January plus one month gives the last day of February.
        /// Any other value returns dt unchanged.
        /// </summary>
        public static DateTime AddInterval(DateTime dt, PWEnum.LogPeriodType intv)
        {
            switch (intv)
            {
                case PWEnum.LogPeriodType.None: case PWEnum.LogPeriodType.Five: case PWEnum.LogPeriodType.Quarter: case PWEnum.LogPeriodType.Hour:
                case PWEnum.LogPeriodType.Day: case PWEnum.LogPeriodType.Week:
                    return dt.AddMinutes((int)intv);
                case PWEnum.LogPeriodType.Month: return dt.AddMonths(1);
                case PWEnum.LogPeriodType.Year: return dt.AddYears(1);
                default: return dt;
            }
        }

        /// <summary>
        /// One lock shared by all Save methods.
        /// </summary>
        private static object _pnglock = new object();

        /// <summary>
        /// Builds a chart of usage and production, costs and revenue, or CO2 emission. Wide slots
        /// get stacked bars split into off-peak and peak parts; narrow slots get lines of the
        /// totals. When both sides exist, a line of their net difference is added. It also writes
        /// the computed axis and legend labels and the value format back into list.
        /// </summary>
        public static XYChart CreateXY(PWFormattedLogDataList list, int width, int height,
            bool showlegend, Dictionary<string, int> colorscheme)
        {
            // The builder can be called on its own, so it completes the scheme itself. Indexing
            // keys such as "usage" below relies on this.
            colorscheme = ConvertColorScheme(colorscheme);

            // Prepare the data series and the labels
            if (list == null || list.list.Count == 0)
            {
                // Only the first use adds the empty item to the shared fallback list; later uses
                // reuse it.
                if (_nulldatalist.list.Count == 0)
                    _nulldatalist.list.Add(_nulldata);
                list = _nulldatalist;
                list.lastdate = list.firstdate = DateTime.Now;
            }
            // Set only when both the usage-side and production-side totals are positive. It
            // triggers the net-difference arrays below, or the merge of both sides for Emission.
            Boolean hasoffpeak = list.totalusage + list.totalpeakusage > 0 
                && list.totalproduction + list.totalpeakproduction > 0;
            Boolean isproduction = list.isproduction;
            int n = list.list.Count;
            double[] usagedata = new double[n];
            double[] usagepeakdata = new double[n];
            double[] usagetotaldata = new double[n];
            double[] productiondata = new double[n];
            double[] productionpeakdata = new double[n];
            double[] productiontotaldata = new double[n];
            double[] totals = null, totalsoffpeak = null, totalspeak = null;
            string[] labels = new string[n];

            // get maximum y value
            double maxval = Math.Abs(Math.Max(list.maxvalue, 0) - Math.Min(list.minvalue, 0));
            // scale trick for useful min max output
            double scale = maxval < 0.05 ?
                (list.viewtype == PWEnum.LogViewType.Costs ? 100 : 1000) :
                1; // for very small values, use other units
            // maxval is the span from the lower of min and 0 to the higher of max and 0: max 0.02
            // and min -0.01 give 0.03. Below 0.05 the values are multiplied by 100 for costs or
            // 1000 otherwise, and shown without decimals. Otherwise decimals follow size: 0.8 gets
            // 3, 5.2 gets 2, 42 gets 1, 250 gets 0.
            int precision = scale > 1 ? 0 : maxval < 1 ? 3 : maxval < 10 ? 2 : maxval < 100 ? 1 : 0;
            maxval *= scale;

            // Filter out empty series (value==NoValue) and
            // read data including costs and revenue or environment and put it into PWFormattedLogDataList
            // create labels
            int range = 0;
            // True when any peak total is non-zero. It adds the peak and off-peak legend labels
            // and reserves a second legend row.
            bool hasoffpeakproduction = list.totalpeakusage + list.totalpeakcosts + list.totalpeakemission + list.totalpeakproduction + list.totalpeakrevenue != 0;
            // These decide whether each bar group is split into off-peak and peak parts.
            bool haspeakusage = (list.totalpeakusage + list.totalpeakcosts + list.totalpeakemission) != 0;
            bool haspeakproduction = (list.totalpeakproduction + list.totalpeakrevenue) != 0;
            // These decide which sides are drawn at all. They use energy totals only, whatever the
            // view type.
            bool hasusage = (list.totalusage + list.totalpeakusage) != 0;
            bool hasproduction = (list.totalproduction + list.totalpeakproduction) != 0;
            DateTime lastdate = DateTime.MinValue;
            _T("{dd MMM}");
            double minv = 0, maxv = 0;
            // index counts filled slots, lindex the last labelled slot. pindex stays -1, so every
            // item gets its own slot and one label.
            int index = -1, pindex = -1, lindex = -1;
            for (int i = 0; i < n; i++)
            {
                PWFormattedLogData item = list.list[i];
                double usage, peakusage, production, peakproduction;
                // Maps the view type to the four quantities. Emission has no production side, and
                // any other view yields zeros.
                switch (list.viewtype)
                {
                    case PWEnum.LogViewType.Usage:
                        usage = item.usage;
                        peakusage = item.peakusage;
                        production = item.production;
                        peakproduction = item.peakproduction;
                        break;
                    case PWEnum.LogViewType.Costs:
                        usage = item.costs;
                        peakusage = item.peakcosts;
                        production = item.revenue;
                        peakproduction = item.peakrevenue;
                        break;
                    case PWEnum.LogViewType.Emission:
                        usage = item.co2emission;
                        peakusage = item.peakco2emission;
                        production = peakproduction = 0;
                        break;
                    default:
                        usage = peakusage = production = peakproduction = 0;
                        break;
                }
                // NaN becomes NoValue before scaling. A sum that includes it is still stored, but
                // such sums are kept out of the range checks below.
                if (double.IsNaN(usage)) usage = NoValue;
                if (double.IsNaN(peakusage)) peakusage = NoValue;
                if (double.IsNaN(production)) production = NoValue;
                if (double.IsNaN(peakproduction)) peakproduction = NoValue;
                index++;
                // Keeping 0 inside the range makes the y axis always include zero.
                maxv = Math.Max(maxv, 0);
                minv = Math.Min(minv, 0);
                usagedata[index] = scale*usage;
                usagepeakdata[index] = scale*peakusage;
                usagetotaldata[index] = scale*(usage + peakusage);
                // Only slots where both parts are present can widen the range.
                if (usage != NoValue && peakusage != NoValue)
                {
                    maxv = Math.Max(maxv, usagetotaldata[index]);
                    minv = Math.Min(minv, usagetotaldata[index]);
                }
                productiondata[index] = scale*production;
                productionpeakdata[index] = scale*peakproduction;
                productiontotaldata[index] = scale*(production + peakproduction); 
                if (production != NoValue && peakproduction != NoValue)
                {
                    maxv = Math.Max(maxv, productiontotaldata[index]);
                    minv = Math.Min(minv, productiontotaldata[index]); 
                }
                // Chooses the label for this slot from the resolution and from lastdate, the
                // latest date already labelled.
                if (index > pindex)
                {
                    index = Math.Max(index, pindex);
                    if (index > lindex)
                    {
                        DateTime dt = item.date;
                        string label;
                        switch (list.resolution)
                        {
                            case PWEnum.LogPeriodType.Five:
                            case PWEnum.LogPeriodType.Quarter:
                            case PWEnum.LogPeriodType.Hour:
                                // Intraday slots show "05 Mar" at the first point of a new day and
                                // "HH:mm" otherwise. lastdate starts at DateTime.MinValue, so the
                                // first point always shows the date.
                                label = (dt.Date.CompareTo(lastdate)!=0)
                                    ? string.Format("{0:00} {1}", dt.Day, _monthNameList[dt.Month - 1])
                                    : dt.ToString("HH:mm");
                                break;
                            case PWEnum.LogPeriodType.Day:
                                // Gives labels like "Tue 05 Mar" from the translated name lists.
                                label = string.Format("{0} {1:00} {2}",
                                    _dayNameList[(int)dt.DayOfWeek], dt.Day, _monthNameList[dt.Month - 1]);
                                break;
                            case PWEnum.LogPeriodType.Week:
                                // item.index is split as index / 100 and index % 100. For example
                                // 202314 shows "14" in the same year as the last label, or "(2023)
                                // 14" when the year differs, as on the first point.
                                label = (dt.Year == lastdate.Year)
                                    ? string.Format("{0:00}", item.index % 100)
                                    : string.Format("({0}) {1:00}", item.index / 100, item.index % 100);
                                break;
                            case PWEnum.LogPeriodType.Month:
                                // Shows only the month name, adding the year on the first point
                                // and whenever the year changes, as in "Jan 2024".
                                label = (lastdate.Year == dt.Year)
                                    ? _monthNameList[dt.Month - 1]
                                    : _monthNameList[dt.Month - 1] + " " + dt.Year;
                                break;
                            case PWEnum.LogPeriodType.Year:
                                label = item.date.ToString("yyyy");
                                break;
                            default:
                                label = "";
                                break;
                        }
                        labels[index] = label;
                        // range is the longest label length in characters. At about 6 px per
                        // character it decides x-label rotation and the space reserved below the
                        // plot.
                        if (label.Length > range)
                            range = label.Length;

                        // lastdate only moves forward, so an out-of-order item does not reset the
                        // day and year comparisons.
                        if (lastdate < dt.Date)
                            lastdate = dt.Date;
                        lindex = index;
                    }
                }
            }
            // The trim only shortens the arrays when fewer slots than items were filled.
            n = index + 1;
            if (n < usagedata.Length)
            {
                if (hasusage)
                {
                    usagedata = Trim(usagedata, n);
                    usagepeakdata = Trim(usagepeakdata, n);
                    usagetotaldata = Trim(usagetotaldata, n);
                }
                if (hasproduction)
                {
                    productiondata = Trim(productiondata, n);
                    productionpeakdata = Trim(productionpeakdata, n);
                    productiontotaldata = Trim(productiontotaldata, n);
                }
                labels = Trim(labels, n);
            }
            if (hasoffpeak)
            {
                // Emission values have no production side, so the production arrays are added to
                // the usage arrays. The chart then falls back to a single usage series.
                if (list.viewtype == PWEnum.LogViewType.Emission)
                {
                    for (int i = 0; i < n; i++)
                    {
                        usagedata[i] += productiondata[i];
                        usagepeakdata[i] += productionpeakdata[i];
                        usagetotaldata[i] += productiontotaldata[i];
                        if (Math.Abs(usagetotaldata[i]) < NoValue)
                        {
                            maxv = Math.Max(maxv, usagetotaldata[i]);
                            minv = Math.Min(minv, usagetotaldata[i]);
                        }
                    }
                    hasoffpeak = false;
                    hasusage = true;
                    isproduction = false;
                    hasproduction = false;
                }
                else
                {
                    // Net arrays: production minus usage for a production list, usage minus
                    // production otherwise. For example usage total 5 and production total 3 in a
                    // usage list give 2. Only totalspeak, built from the combined totals, is
                    // drawn, as the total line.
                    totals = new double[n];
                    totalsoffpeak = new double[n];
                    totalspeak = new double[n];
                    for (int i = 0; i < n; i++)
                    {
                        if (isproduction)
                        {
                            totals[i] = productiondata[i] - usagedata[i];
                            totalsoffpeak[i] = productionpeakdata[i] - usagepeakdata[i];
                            totalspeak[i] = productiontotaldata[i] - usagetotaldata[i];
                        }
                        else
                        {
                            totals[i] = usagedata[i] - productiondata[i];
                            totalsoffpeak[i] = usagepeakdata[i] - productionpeakdata[i];
                            totalspeak[i] = usagetotaldata[i] - productiontotaldata[i];
                        }
                        // Differences involving NoValue are far beyond any real value, so the size
                        // test keeps them out of the axis range.
                        if (Math.Abs(totalspeak[i]) < NoValue)
                        {
                            maxv = Math.Max(maxv, totalspeak[i]);
                            minv = Math.Min(minv, totalspeak[i]);
                        }
                    }
                }
            }

            // Reserves 60 px on the left for y labels and 20 px on the right. The top margin grows
            // from 10 to 30 px when there is a title.
            int x_margin = 60;
            int y_margin = string.IsNullOrEmpty(list.title) ? 10 : 30;
            int pwidth = width - (x_margin + 20);
            // Slot width is the plot width over the number of points, at least 1 px. Width 600
            // gives pwidth 520: 48 points give 10 px slots with bars, 200 points give 2 px slots
            // and lines. Labels rotate once the longest label times 6 px reaches the slot, so "Tue
            // 05 Mar" (60 px) rotates in a 10 px slot.
            int barWidth = Math.Max(1, pwidth / n);
            int graphWidth = barWidth;
            double ratio = (double)n / pwidth;
            bool showbargroup = graphWidth < 10;
            bool rotatedxlabels = (range * 6)>= barWidth;
            // Label step: 48 points in 520 px give max(0, 1) = 1, so every label; 200 points give
            // max(8, 7) = 8.
            int xinterval = Math.Max(10 - graphWidth, (int)(20 * ratio));
            // The plot height loses the top margin, 60 px for a two-row legend, 40 px for one row
            // or 20 px with no legend, and the rotated label height of at least 20 px.
            int pheight = height - y_margin - (showlegend ? (!showbargroup && hasoffpeakproduction && hasusage && hasproduction ? 60 : 40) : 20) - (rotatedxlabels ? Math.Max(20, range * 6) : 0);

            // titles
            string energytitle = "{kWh}";
            // Only the low byte of the data type selects the unit. Volume and Temperature are
            // labelled in cubic metres, everything else in kWh.
            switch (list.datatype & (PWEnum.LogDataType)0xFF)
            {
                case PWEnum.LogDataType.Volume: case PWEnum.LogDataType.Temperature:
                    energytitle = "{m<*super*>3<*/*>}"; break;
            }
            switch (list.viewtype)
            {
                case PWEnum.LogViewType.Costs:
                    list.xusagelbl = _T("{Costs}");
                    list.xproductionlbl = _T("{Revenue}");
                    list.xusagetotallbl = _T("{Total costs}");
                    list.xproductiontotallbl = _T("{Total revenue}");
                    // A scaled axis notes its factor. Scale 1000 appends " (x 0.001)", formatted
                    // with the current culture.
                    list.ylbl = _T("{€}") + (scale > 1 ? string.Format(" (x {0})", 1 / scale) : "");
                    break;
                case PWEnum.LogViewType.Emission:
                    list.xusagelbl = "<*block*>" + _T("{CO<*sub*>2<*/*> emission}");
                    list.xusagetotallbl = "<*block*>" + _T("{Total CO<*sub*>2<*/*> emission}");
                    list.ylbl = "<*block*>" + _T("{kgCO<*sub*>2<*/*>}") + (scale > 1 ? string.Format(" (x {0})", 1 / scale) : "");
                    break;
                default:
                    list.xusagelbl = _T("{Usage}");
                    list.xproductionlbl = _T("{Production}");
                    list.xusagetotallbl = _T("{Total usage}");
                    list.xproductiontotallbl = _T("{Total production}");
                    list.ylbl = "<*block*>" + _T(energytitle) + (scale > 1 ? string.Format(" (x {0})", 1 / scale) : "");
                    break;
            }
            // The source name is appended to both side labels, and the peak labels below are built
            // from these.
            list.xusagelbl = string.Format("{0} {1}", list.xusagelbl, list.sourcename);
            list.xproductionlbl = string.Format("{0} {1}", list.xproductionlbl, list.sourcename);
            if (hasoffpeakproduction)
            {
                list.xusageoffpeaklbl = string.Format("{0}, {1}", list.xusagelbl, _T("{off-peak hours}"));
                list.xusagepeaklbl = string.Format("{0}, {1}", list.xusagelbl, _T("{peak hours}"));
                list.xproductionoffpeaklbl = string.Format("{0}, {1}", list.xproductionlbl, _T("{off-peak hours}"));
                list.xproductionpeaklbl = string.Format("{0}, {1}", list.xproductionlbl, _T("{peak hours}"));
            }
            // For costs the decimals are capped at 2, and the upper value is set to 1 before the
            // axis rounding below.
            if (list.viewtype == PWEnum.LogViewType.Costs && precision>2)
            {
                precision = 2;
                maxv = 1;
            }
            // Produces a ChartDirector format such as "{value|2,.}": decimals, then the first
            // character of the UI culture's group separator and of its decimal separator.
            list.valueformat = "{value|" + precision + CultureInfo.CurrentUICulture.NumberFormat.NumberGroupSeparator[0] + CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator[0] + "}";

            // create x-axis labels
            if (list.resolution == PWEnum.LogPeriodType.Hour)
            {
                // Snaps hourly label steps to readable hour counts. Steps of 9 to 12 become 12, 6
                // to 8 become 6, and 5 becomes 4. Steps over 12 become whole days, so 30 gives 24
                // and 45 gives 48. Steps up to 4 stay as they are.
                switch (xinterval)
                {
                    case 9: case 10: case 11: case 12: xinterval = 12; break;
                    case 6: case 7: case 8: xinterval = 6; break;
                    case 5: xinterval = 4; break;
                    default:
                        if (xinterval > 12) 
                            xinterval = Math.Max(24, 24 * ((4 + xinterval) / 24));
                        break;
                }
            }

            // scale factor for axis is 0 to 10,
            // and never higher than maximum value of the data
            maxv = Math.Sign(maxv)*GetMaxY(scale, Math.Abs(maxv)/scale);
            minv = Math.Sign(minv)*GetMaxY(scale, Math.Abs(minv) / scale);

            // The first series uses usage colours unless the list is a production list without
            // both sides, in which case production colours are used.
            int peakColor = ((hasoffpeak || !isproduction) ? colorscheme["usage"] : colorscheme["production"]);
            int productionColor = colorscheme["production"];
            int peakPeakColor = ((hasoffpeak || !isproduction) ? colorscheme["peakusage"] : colorscheme["peakproduction"]);
            int peakProductionColor = colorscheme["peakproduction"];

            // Create a XYChart object
            XYChart c = new XYChart(width, height);
            InitLanguage(c);

            // transparent colors
            int backgroundcolor = colorscheme["background"];
            // A transparent background, or any value with bits above 0xffffff, is replaced by the
            // near-white 0xfffffe. That colour is then declared transparent in the output image.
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
                // The legend sits 15 px higher when a second row of peak labels is expected. At
                // height 400 with no title it is placed at y 375, otherwise at 392.
                LegendBox b = c.addLegend (x_margin, height - (y_margin + (!showbargroup && hasoffpeakproduction && hasusage && hasproduction ? 15 : -2)), false);
                b.setBackground(Chart.Transparent, Chart.Transparent);
                b.setFontColor(colorscheme["labels"]);
            }

            // Add a title to the y axis
            Axis ax = c.yAxis();
            // An axis top of exactly 10 gets fixed ticks of 1; any other range uses the library's
            // automatic ticks.
            if (maxv == 10)
                ax.setLinearScale(minv, maxv, 1, 1);
            else
                ax.setLinearScale(minv, maxv);
            ax.setLabelStyle("Tahoma", 8, colorscheme["labels"]);
            TextBox t = ax.setTitle(list.ylbl);
            t.setFontStyle("Tahoma bold");
            t.setFontSize(9);
            ax.setLabelFormat(list.valueformat);

            // Set the labels on the x axis. Rotate font so it no overlap
            Axis xax = c.xAxis();
            xax.setLabels(labels);
            xax.setLabelStyle("Tahoma", 8, colorscheme["labels"], rotatedxlabels? 90 : 0);
            // Shows every xinterval-th label, using the step computed or snapped above.
            xax.setLabelStep(xinterval);

            // total series
            if (hasusage && hasproduction)
            {
                // The net line is drawn whenever both sides have data. It uses the totalspeak
                // array computed in the hasoffpeak block above.
                LineLayer lt = c.addLineLayer2();
                lt.setLineWidth(2);
                lt.addDataSet(totalspeak, isproduction? colorscheme["totalproduction"] : colorscheme["totalusage"], 
                    isproduction ? list.xproductiontotallbl : list.xusagetotallbl);
            }

            // Slots under 10 px wide are too narrow for bars, so only the combined totals are
            // drawn as lines.
            if (showbargroup)
            {
                // Add a line layer to the chart
                LineLayer layer = c.addLineLayer2();

                // Add the data sets to the line layer. 
                if (hasusage) layer.addDataSet(usagetotaldata, peakColor, list.xusagelbl);
                if (hasproduction) layer.addDataSet(productiontotaldata, productionColor, list.xproductionlbl);
            }
            else
            {
                // adjust so the tick is before the interval, 
                // makes it easier to read the start of the interval
                if (list.resolution == PWEnum.LogPeriodType.Hour)
                {
                    // Moves labels and ticks half a slot left so a tick marks the start of each
                    // hour.
                    xax.setLabelOffset(-0.5);
                    xax.setTickOffset(-0.5);
                }

                // Add a bar layer to the chart
                BarLayer layer = c.addBarLayer2(Chart.Stack, 0);
                layer.setBarWidth((int)(barWidth*0.75));

                // Add the data sets to the bar layer
                if (hasusage)
                {
                    layer.addDataGroup();
                    // With peak values the usage bar stacks off-peak and peak parts; otherwise it
                    // is one bar under the plain label.
                    if (haspeakusage)
                    {
                        layer.addDataSet(usagedata, peakColor, list.xusageoffpeaklbl);
                        layer.addDataSet(usagepeakdata, peakPeakColor, list.xusagepeaklbl);
                    }
                    else
                        layer.addDataSet(usagedata, peakColor, list.xusagelbl);
                }
                if (hasproduction)
                {
                    layer.addDataGroup();
                    if (haspeakproduction)
                    {
                        layer.addDataSet(productiondata, productionColor, list.xproductionoffpeaklbl);
                        layer.addDataSet(productionpeakdata, peakProductionColor, list.xproductionpeaklbl);
                    }
                    else
                        layer.addDataSet(productiondata, productionColor, list.xproductionlbl);
                }
            }

            return c;
        }

        /// <summary>
        /// Draws temperature on the left axis and humidity on the right axis as two lines, over
        /// fixed axis ranges. Only the Climate view fills any data.
        /// </summary>
        public static XYChart CreateClimateXY(PWFormattedEnvironmentDataList list, int width, int height,
            bool showlegend, Dictionary<string, int> colorscheme)
        {
            colorscheme = ConvertColorScheme(colorscheme);

            // Prepare the data series and the labels
            if (list == null || list.list.Count == 0)
            {
                // The fallback environment list is switched to the Climate view on first use, so
                // the data loop fills its single slot.
                if (_nullenvironmentdatalist.list.Count == 0)
                {
                    _nullenvironmentdatalist.list.Add(_nullenvironmentdata);
                    _nullenvironmentdatalist.viewtype = PWEnum.LogViewType.Climate;
                }
                list = _nullenvironmentdatalist;
            }
            int n = list.list.Count;
            double[] temperaturedata = new double[n];
            double[] humiditydata = new double[n];
            string[] labels = new string[n];
            // Fixed axis ranges: temperature tops at 50 or 100, and its bottom steps down through
            // 0, -10, -20 and -50. A minimum of -12 gives -20. Humidity tops at 50, 75 or 100 from
            // 0, so a maximum of 60 gives 75.
            double ymaxtemp = list.maxtemperature > 50 ? 100 : 50;
            double yextratemp = list.mintemperature < -20 ? -50 : (list.mintemperature < -10 ? -20 : (list.mintemperature < 0 ? -10 : 0));
            double ymaxvent = list.maxhumidity > 75 ? 100 : (list.maxhumidity > 50 ? 75 : 50);
            double yextravent = 0;

            // Filter out empty series (value==NoValue) and
            // read data including temperature and humidity 
            int range = 0;
            // validdate holds the date of the previous point. It is updated on every labelled
            // point, even when dates go backwards, and decides whether intraday labels show the
            // date or the time.
            DateTime validdate = Constant.VALNELIX_VALIDDATE;
            _T("{dd MMM}");
            int index = -1, pindex = -1, lindex = -1;
            for (int i = 0; i < n; i++)
            {
                PWFormattedEnvironmentData item = list.list[i];
                switch (list.viewtype)
                {
                    case PWEnum.LogViewType.Climate:
                        // Slots advance only for the Climate view, so labels are built only for
                        // items that got a slot.
                        index++;
                        temperaturedata[index] = double.IsNaN(item.temperature) ? NoValue : item.temperature;
                        humiditydata[index] = double.IsNaN(item.humidity) ? NoValue : item.humidity;
                        break;
                }
                if (index > pindex)
                {
                    index = Math.Max(index, pindex);
                    if (index > lindex)
                    {
                        DateTime dt = item.logdate;
                        string label;
                        switch (list.resolution)
                        {
                            case PWEnum.LogPeriodType.Five:
                            case PWEnum.LogPeriodType.Quarter:
                            case PWEnum.LogPeriodType.ValnelixMinute:
                            case PWEnum.LogPeriodType.Hour:
                                label = (dt.Date.CompareTo(validdate) != 0)
                                    ? string.Format("{0:00} {1}", dt.Day, _monthNameList[dt.Month - 1])
                                    : dt.ToString("HH:mm");
                                break;
                            case PWEnum.LogPeriodType.Day:
                                label = string.Format("{0} {1:00} {2}",
                                    _dayNameList[(int)dt.DayOfWeek], dt.Day, _monthNameList[dt.Month - 1]);
                                break;
                            case PWEnum.LogPeriodType.Week:
                                label = (dt.Year == validdate.Year)
                                    ? string.Format("{0:00}", item.index % 100)
                                    : string.Format("({0}) {1:00}", item.index / 100, item.index % 100);
                                break;
                            case PWEnum.LogPeriodType.Month:
                                label = (validdate.Year == dt.Year)
                                    ? _monthNameList[dt.Month - 1]
                                    : _monthNameList[dt.Month - 1] + " " + dt.Year;
                                break;
                            case PWEnum.LogPeriodType.Year:
                                label = item.logdate.ToString("yyyy");
                                break;
                            default:
                                label = "";
                                break;
                        }
                        labels[index] = label;
                        if (label.Length > range)
                            range = label.Length;

                        validdate = item.logdate.Date;
                        lindex = index;
                    }
                }
            }
            // n becomes the number of filled slots, and the arrays are trimmed to it.
            n = Math.Max(index, pindex) + 1;
            if (n < temperaturedata.Length)
            {
                temperaturedata = Trim(temperaturedata, n);
                humiditydata = Trim(humiditydata, n);
                labels = Trim(labels, n);
            }


            // The left margin is 40 px without a title and 60 px with one. 60 px is always kept on
            // the right for the humidity axis, and space for rotated labels is always reserved.
            int x_margin = string.IsNullOrEmpty(list.title) ? 40 : 60;
            int y_margin = string.IsNullOrEmpty(list.title) ? 10 : 30;
            int pwidth = width - (x_margin + 60);
            int pheight = height - y_margin - (showlegend ? 40 : 20) - Math.Max(20, range * 6);

            // Axis labels
            string temptitle = "{°C}";
            string hygrotitle = "{%H}";

            // Add the data series
            switch (list.viewtype)
            {
                case PWEnum.LogViewType.Climate:
                    // Axis and series labels are only set for the Climate view.
                    list.xtemperaturelbl = _T("{Temperature}");
                    list.xhumiditylbl = _T("{Humidity}");
                    list.ylbl = _T(temptitle);
                    list.ylbl2 = _T(hygrotitle);
                    break;
            }
            // No decimals
            list.valueformat = "{value|0}";

            int temperatureColor = colorscheme["temperature"];
            int humidityColor = colorscheme["humidity"];

            // Create a XYChart object
            XYChart c = new XYChart(width, height);
            InitLanguage(c);
            // transparent colors
            int backgroundcolor = colorscheme["background"];
            // Same transparent-background handling as in CreateXY.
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
                // One legend row sits just below the plot, at height - y_margin + 2.
                LegendBox b = c.addLegend(x_margin, height - (y_margin - 2), false);
                b.setBackground(Chart.Transparent, Chart.Transparent);
                b.setFontColor(colorscheme["labels"]);
            }

            // Add axis titles
            Axis atemp = c.yAxis();
            // The left axis carries temperature and the right axis humidity, each over the fixed
            // range chosen above.
            Axis ahydro = c.yAxis2();
            atemp.setLinearScale(yextratemp, ymaxtemp);
            atemp.setLabelStyle("Tahoma", 8, colorscheme["labels"]);
            ahydro.setLinearScale(yextravent, ymaxvent);
            ahydro.setLabelStyle("Tahoma", 8, colorscheme["labels"]);
            TextBox t = atemp.setTitle(list.ylbl);
            t.setFontStyle("Tahoma bold");
            t.setFontSize(9f);
            atemp.setLabelFormat(list.valueformat);
            t = ahydro.setTitle(list.ylbl2);
            t.setFontStyle("Tahoma bold");
            t.setFontSize(9f);
            ahydro.setLabelFormat(list.valueformat);

            // Set the labels on the x axis. Rotate font so are no overlap
            Axis xax = c.xAxis();
            xax.setLabels(labels);
            // Labels are always rotated 90 degrees here, unlike CreateXY.
            xax.setLabelStyle("Tahoma", 8, colorscheme["labels"], 90f);
            // When a slot is narrower than 20 px, the step keeps labels about 20 px apart. Width
            // 600 without a title gives pwidth 500; 100 points give 5 px slots, so step (int)(20 /
            // 5) = 4.
            if (pwidth / n < 20)
            {
                double radius = (double)pwidth / n;  // max radius height of labels if all 90 degrees rotated
                xax.setLabelStep((int)(20 / radius));
            }
            // Add a line layer to the chart
            LineLayer layer = c.addLineLayer();
            layer.setLineWidth(2);

            // Add the temperature data set to the line layer
            layer.addDataSet(temperaturedata, temperatureColor, list.xtemperaturelbl);

            // Add a line layer to the chart
            layer = c.addLineLayer2();
            layer.setLineWidth(2);
            // The second line layer is bound to the right-hand axis, so humidity uses its own
            // scale.
            layer.setUseYAxis2();

            // Add the humidity data set to the line layer
            layer.addDataSet(humiditydata, humidityColor, list.xhumiditylbl);

            return c;
        }

        /// <summary>
        /// Draws occupation values as one bar series, with the y axis rounded by GetMaxY. Only the
        /// Minutes view fills any data.
        /// </summary>
        public static XYChart CreateOccupationXY(PWFormattedMinutesDataList list, int width, int height,
            bool showlegend, Dictionary<string, int> colorscheme)
        {
            colorscheme = ConvertColorScheme(colorscheme);

            // Prepare the data series and the labels
            if (list == null || list.list.Count == 0)
            {
                // The fallback minutes list is switched to the Minutes view on first use, so its
                // one empty item is plotted.
                if (_nullminutesdatalist.list.Count == 0)
                {
                    _nullminutesdatalist.list.Add(_nullminutesdata);
                    _nullminutesdatalist.viewtype = PWEnum.LogViewType.Minutes;
                }
                list = _nullminutesdatalist;
            }
            int n = list.list.Count;
            double[] occupationdata = new double[n];
            string[] labels = new string[n];

            // get maximum y value
            double maxval = Math.Abs(Math.Max(list.maxvalue, 0) - Math.Min(list.minvalue, 0));
            // scale trick for useful min max output
            double scale = 1;
            maxval *= scale;

            // create labels
            int range = 0;
            DateTime validdate = Constant.VALNELIX_VALIDDATE;
            _T("{dd MMM}");
            double minv = 0, maxv = 0;
            int index = -1, pindex = -1, lindex = -1;
            for (int i = 0; i < n; i++)
            {
                PWFormattedMinutesData item = list.list[i];
                switch (list.viewtype)
                {
                    case PWEnum.LogViewType.Minutes:
                        
                        // Only the Minutes view fills slots and tracks the range, which starts at
                        // 0 on both sides.
                        index++;
                        occupationdata[index] = item.occupation;
                        maxv = Math.Max(maxv, occupationdata[index]);
                        minv = Math.Min(minv, occupationdata[index]);
                        break;
                }
                if (index > pindex)
                {
                    index = Math.Max(index, pindex);
                    if (index > lindex)
                    {
                        DateTime dt = item.logdate;
                        string label;
                        switch (list.resolution)
                        {
                            case PWEnum.LogPeriodType.Five:
                            case PWEnum.LogPeriodType.Quarter:
                            case PWEnum.LogPeriodType.ValnelixMinute:
                            case PWEnum.LogPeriodType.Hour:
                                label = (dt.Date.CompareTo(validdate) != 0)
                                    ? string.Format("{0:00} {1}", dt.Day, _monthNameList[dt.Month - 1])
                                    : dt.ToString("HH:mm");
                                break;
                            case PWEnum.LogPeriodType.Day:
                                label = string.Format("{0} {1:00} {2}",
                                    _dayNameList[(int)dt.DayOfWeek], dt.Day, _monthNameList[dt.Month - 1]);
                                break;
                            case PWEnum.LogPeriodType.Week:
                                label = (dt.Year == validdate.Year)
                                    ? string.Format("{0:00}", item.index % 100)
                                    : string.Format("({0}) {1:00}", item.index / 100, item.index % 100);
                                break;
                            case PWEnum.LogPeriodType.Month:
                                label = (validdate.Year == dt.Year)
                                    ? _monthNameList[dt.Month - 1]
                                    : _monthNameList[dt.Month - 1] + " " + dt.Year;
                                break;
                            case PWEnum.LogPeriodType.Year:
                                label = item.logdate.ToString("yyyy");
                                break;
                            default:
                                label = "";
                                break;
                        }
                        labels[index] = label;
                        if (label.Length > range)
                            range = label.Length;

                        validdate = item.logdate.Date;
                        lindex = index;
                    }
                }
            }
            // n becomes the number of filled slots, and the arrays are trimmed to it.
            n = Math.Max(index, pindex) + 1;
            if (n < occupationdata.Length)
            {
                occupationdata = Trim(occupationdata, n);
                labels = Trim(labels, n);
            }

            int x_margin = 60;
            int y_margin = string.IsNullOrEmpty(list.title) ? 10 : 30;
            int pwidth = width - (x_margin + 20);

            // Space for rotated labels, at least 20 px, is always reserved because labels are
            // always rotated.
            int pheight = height - y_margin - (showlegend ? 40 : 20) - Math.Max(20, range * 6);

            // titles
            string energytitle = "{%}";
            switch (list.viewtype)
            {
                case PWEnum.LogViewType.Minutes:
                    list.xoccupationlbl = _T("{Occupation}");
                    list.ylbl = _T(energytitle);
                    break;
            }
            list.valueformat = "{value|0}";

            // scale factor for axis is 0 to 10,
            // and never higher than maximum value of the data
            maxv = Math.Sign(maxv) * GetMaxY(scale, Math.Abs(maxv) / scale);
            minv = Math.Sign(minv) * GetMaxY(scale, Math.Abs(minv) / scale);

            int occupationColor = colorscheme["occupation"];

            // Create a XYChart object
            XYChart c = new XYChart(width, height);
            InitLanguage(c);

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

            // Add a title to the y axis
            Axis ax = c.yAxis();
            // An axis top of exactly 10 gets fixed ticks of 1; any other range uses automatic
            // ticks.
            if (maxv == 10)
                ax.setLinearScale(minv, maxv, 1, 1);
            else
                ax.setLinearScale(minv, maxv);
            ax.setLabelStyle("Tahoma", 8, colorscheme["labels"]);
            TextBox t = ax.setTitle(list.ylbl);
            t.setFontStyle("Tahoma bold");
            t.setFontSize(9);
            ax.setLabelFormat(list.valueformat);

            // Set the labels on the x axis. Rotate font so are no overlap
            Axis xax = c.xAxis();


            // Add a bar layer to the chart
            BarLayer layer = c.addBarLayer2();

            // Add the data set to the bar layer
            layer.addDataSet(occupationdata, occupationColor, list.xoccupationlbl);

            xax.setLabels(labels);
            xax.setLabelStyle("Tahoma", 8, colorscheme["labels"], 90);
            // Same label thinning as the climate chart: labels are kept about 20 px apart when
            // slots are narrow.
            if (pwidth / n < 20)
            {
                double radius = (double)pwidth / n;  // max radius height of labels if all 90 degrees rotated
                xax.setLabelStep((int)(20 / radius));
            }
            return c;
        }

        private class XYLayer
        {
            private LineLayer layer;
        }

        /// <summary>
        /// Compares two energy lists, alist and clist. It first pads the start and end of each list
        /// with blank items carrying the other list's dates and indexes. Items are then paired by
        /// position, and inner gaps are not realigned. It draws overlaid bars per side, or lines
        /// when slots are narrow. alist must not be null.
        /// </summary>
        public static XYChart CreateComparativeXY(PWFormattedLogDataList alist, PWFormattedLogDataList clist, int width, int height,
            bool showlegend, Dictionary<string, int> colorscheme)
        {
            colorscheme = ConvertColorScheme(colorscheme);

            // ensure both lists are filled up and have the same length
            if (clist == null)
                clist = new PWFormattedLogDataList(alist.datatype, alist.list.Count);
            // A null clist is replaced by a new list built from alist's data type and count.
            int nc = clist.list.Count;
            int n = alist.list.Count;
            // With both lists empty, alist becomes the shared fallback list, whose single item
            // makes n equal 1. clist then gets one blank item below.
            if (n==0 && nc == 0)
            {
                if (_nulldatalist.list.Count == 0)
                    _nulldatalist.list.Add(_nulldata);
                alist = _nulldatalist;
                alist.lastdate = alist.firstdate = DateTime.Now;
                n++;
            }

            // An empty alist gets one blank item with clist's last index and date, so both lists
            // have an end to align to.
            if (n == 0)
            {
                PWFormattedLogData pdl = new PWFormattedLogData(alist.datatype);
                pdl.index = clist.list[nc - 1].index;
                pdl.date = clist.list[nc - 1].date;
                alist.list.Add(pdl);
                n = alist.list.Count;
            }

            // An empty clist likewise gets a blank copy of alist's last index and date.
            if (nc == 0 && n > 0)
            {
                PWFormattedLogData pdl = new PWFormattedLogData(clist.datatype);
                pdl.index = alist.list[n - 1].index;
                pdl.date = alist.list[n - 1].date;
                clist.list.Add(pdl);
                nc = clist.list.Count;
            }

            int i = 0;
            PWEnum.LogDataType datatype = alist.list[0].datatype;
            // Prepends blank items to alist for each clist date earlier than alist's first. For
            // example alist [3, 4] and clist [1, 2, 3] give alist [1, 2, 3, 4].
            while (i < nc && clist.list[i].date < alist.list[i].date)
            {
                PWFormattedLogData item = clist.list[i];
                PWFormattedLogData pdl = new PWFormattedLogData(datatype);
                pdl.date = item.date;
                pdl.index = item.index;
                alist.list.Insert(i, pdl);
                i++;
            }
            n = alist.list.Count;
            i = nc - 1;
            DateTime validdate = (alist.list[n - 1].date);
            // Walks clist backwards and inserts each later date at the same position n, so the
            // appended blanks end up in ascending order. For example clist ending [5, 6] after
            // alist's last date 4 gives [..., 4, 5, 6].
            while (i >= 0 && clist.list[i].date > validdate)
            {
                PWFormattedLogData item = clist.list[i];
                PWFormattedLogData pdl = new PWFormattedLogData(datatype);
                pdl.date = item.date;
                pdl.index = item.index;
                alist.list.Insert(n, pdl);
                i--;
            }
            n = alist.list.Count;


            i = 0;
            datatype = clist.list[0].datatype;
            // Mirrors the two padding passes for clist, with blanks typed after clist's first
            // item.
            while (alist.list[i].date < clist.list[i].date)
            {
                PWFormattedLogData item = alist.list[i];
                PWFormattedLogData pdl = new PWFormattedLogData(datatype);
                pdl.date = item.date;
                pdl.index = item.index;
                clist.list.Insert(i, pdl);
                i++;
            }
            nc = clist.list.Count;
            i = n - 1;
            validdate = (clist.list[nc - 1].date);
            while (alist.list[i].date > validdate)
            {
                PWFormattedLogData item = alist.list[i];
                PWFormattedLogData pdl = new PWFormattedLogData(datatype);
                pdl.date = item.date;
                pdl.index = item.index;
                clist.list.Insert(nc, pdl);
                i--;
            }
            nc = clist.list.Count;
            // Only positions present in both lists are plotted.
            int len = Math.Min(nc, n);

            // Prepare data
            double[] ausagedata = new double[len];
            double[] ausagepeakdata = new double[len];
            double[] adiffusagedata = new double[len];
            double[] cusagedata = new double[len];
            double[] cusagepeakdata = new double[len];
            double[] cdiffusagedata = new double[len];
            string[] labels = new string[len];

            // get maximum y value
            double maxval = Math.Abs(Math.Max(clist.maxvalue, Math.Max(alist.maxvalue, 0)) - Math.Min(clist.minvalue, Math.Min(alist.minvalue, 0)));
            // scale trick for useful min max output
            double scale = maxval < 0.05 ?
                (clist.viewtype == PWEnum.LogViewType.Costs ? 100 : 1000): 
                1; // for very small values, use other units
            // The span covers both lists and zero; scale and decimals follow the same rules as
            // CreateXY.
            int precision = scale > 1 ? 0 : maxval < 1 ? 3 : maxval < 10 ? 2 : maxval < 100 ? 1 : 0;
            maxval *= scale;

            // Filter out empty series (value==NoValue) and
            // read data including costs and revenue or environment and put it into PWFormattedLogDataList
            // create labels
            int range = 0;
            // grouped only matters for the Emission merge below.
            bool grouped = clist.isgrouped || alist.isgrouped; // bars next to each other or not
            validdate = Constant.VALNELIX_VALIDDATE;
            _T("{dd MMM}");
            double maxv = 0, minv = 0, asusum = 0, aspsum = 0, csusum = 0, cssum = 0;

            double asu, asp, csu, cs;
            for (int i1 = 0; i1 < len; i1++)
            {
                PWFormattedLogData cusage = clist.list[i1];
                PWFormattedLogData ausage = alist.list[i1];
                // Labels and dates are taken from alist's items.
                PWFormattedLogData quart = ausage;
                // The view type is taken from clist. asu and asp hold clist's usage and
                // production, csu and cs hold alist's. Each is the sum of off-peak and peak
                // values, both rounded to 4 decimals.
                switch (clist.viewtype)
                {
                    case PWEnum.LogViewType.Usage:
                        asu = Math.Round(cusage.usage, 4) + Math.Round(cusage.peakusage, 4);
                        asp = Math.Round(cusage.production, 4) + Math.Round(cusage.peakproduction, 4);
                        csu = Math.Round(ausage.usage, 4) + Math.Round(ausage.peakusage, 4);
                        cs = Math.Round(ausage.production, 4) + Math.Round(ausage.peakproduction, 4);
                        break;
                    case PWEnum.LogViewType.Costs:
                        asu = Math.Round(cusage.costs, 4) + Math.Round(cusage.peakcosts, 4);
                        asp = Math.Round(cusage.revenue, 4) + Math.Round(cusage.peakrevenue, 4);
                        csu = Math.Round(ausage.costs, 4) + Math.Round(ausage.peakcosts, 4);
                        cs = Math.Round(ausage.revenue, 4) + Math.Round(ausage.peakrevenue, 4);
                        break;
                    case PWEnum.LogViewType.Emission:
                        asu = Math.Round(cusage.co2emission, 4) + Math.Round(cusage.peakco2emission, 4);
                        csu = Math.Round(ausage.co2emission, 4) + Math.Round(ausage.peakco2emission, 4);
                        asp = cs = 0;
                        break;
                    default:
                        asu = asp = csu = cs = 0;
                        break;
                }
                asu *= scale;
                asp *= scale;
                csu *= scale;
                cs *= scale;
                // ausagedata holds clist usage, cusagedata clist production, ausagepeakdata alist
                // usage and cusagepeakdata alist production. The legend labels below follow this
                // mapping.
                ausagedata[i1] = asu;
                cusagedata[i1] = asp;
                ausagepeakdata[i1] = csu;
                cusagepeakdata[i1] = cs;
                // The larger usage minus the larger production: asu 5, csu 3, asp 2 and cs 4 give
                // 1.
                double newdiff = Math.Max(asu, csu) - Math.Max(asp, cs);
                if (newdiff >= 0)
                {
                    adiffusagedata[i1] = newdiff;
                    cdiffusagedata[i1] = newdiff;
                }
                else
                {
                    adiffusagedata[i1] = newdiff;
                    cdiffusagedata[i1] = newdiff;
                }
                // Non-zero sums show which sides to draw. hasausage means usage in either list,
                // hascusage production in either list.
                asusum += asu;
                aspsum += asp;
                csusum += csu;
                cssum += cs;

                int index = i1;
                DateTime dt = quart.date;
                string label;
                switch (clist.resolution)
                {
                    case PWEnum.LogPeriodType.Five:
                    case PWEnum.LogPeriodType.Quarter:
                    case PWEnum.LogPeriodType.Hour:
                        // Same intraday, day, week, month and year label rules as CreateXY. Here
                        // validdate is set from every point.
                        label = (dt.Date.CompareTo(validdate) != 0)
                            ? string.Format("{0:00} {1}", dt.Day, _monthNameList[dt.Month - 1])
                            : dt.ToString("HH:mm");
                        break;
                    case PWEnum.LogPeriodType.Day:
                        label = string.Format("{0} {1:00} {2}",
                            _dayNameList[(int)dt.DayOfWeek], dt.Day, _monthNameList[dt.Month - 1]);
                        break;
                    case PWEnum.LogPeriodType.Week:
                        label = (dt.Year == validdate.Year)
                            ? string.Format("{0:00}", quart.index % 100)
                            : string.Format("({0}) {1:00}", quart.index / 100, quart.index % 100);
                        break;
                    case PWEnum.LogPeriodType.Month:
                        label = (validdate.Year == dt.Year)
                            ? _monthNameList[dt.Month - 1]
                            : _monthNameList[dt.Month - 1] + " " + dt.Year;
                        break;
                    case PWEnum.LogPeriodType.Year:
                        label = quart.date.ToString("yyyy");
                        break;
                    default:
                        label = "";
                        break;
                }
                labels[index] = label;
                if (label.Length > range)
                    range = label.Length;

                validdate = quart.date.Date;
            }
            bool hasausage = (asusum != 0 || csusum != 0);
            bool hascusage = (aspsum != 0 || cssum != 0);
            if (len < ausagedata.Length)
            {
                if (hasausage)
                {
                    ausagedata = Trim(ausagedata, len);
                    ausagepeakdata = Trim(ausagepeakdata, len);
                    adiffusagedata = Trim(adiffusagedata, len);
                }
                if (hascusage)
                {
                    cusagedata = Trim(cusagedata, len);
                    cusagepeakdata = Trim(cusagepeakdata, len);
                    cdiffusagedata = Trim(cdiffusagedata, len);
                }
                labels = Trim(labels, len);
            }

            // grouped emission is shown as one series
            if (grouped && alist.viewtype == PWEnum.LogViewType.Emission)
            {
                // In the Emission view the production arrays are zero, so this sum keeps the usage
                // values. Only the usage side is drawn afterwards.
                for (int i1 = 0; i1 < len; i1++)
                {
                    ausagedata[i1] += cusagedata[i1];
                    ausagepeakdata[i1] += cusagepeakdata[i1];
                    adiffusagedata[i1] += cdiffusagedata[i1];
                }
                grouped = false;
                hasausage = true;
                hascusage = false;
            }

            // Same layout rules as CreateXY, using the paired length len.
            int x_margin = 60;
            int y_margin = string.IsNullOrEmpty(alist.title) ? 10 : 30;
            int pwidth = width - (x_margin + 20);
            int barWidth = Math.Max(1, pwidth / len);
            int graphWidth = barWidth;
            double ratio = (double)len / pwidth;
            bool showbargroup = graphWidth < 10;
            bool rotatedxlabels = ((range * 6) >= barWidth);
            int xinterval = Math.Max(10 - graphWidth, (int)(20 * ratio));
            int pheight = height - y_margin - (showlegend ? (!showbargroup && hasausage && hascusage ? 60 : 40) : 20) - (rotatedxlabels ? Math.Max(20, range * 6) : 0);

            // titles
            string energytitle = "{kWh}";
            // Only the low byte of the data type selects the unit: cubic metres for Volume and
            // Temperature, kWh otherwise.
            switch (alist.datatype & (PWEnum.LogDataType)0xFF)
            {
                case PWEnum.LogDataType.Volume: case PWEnum.LogDataType.Temperature:
                    energytitle = "{m<*super*>3<*/*>}"; break;
            }
            switch (alist.viewtype)
            {
                case PWEnum.LogViewType.Costs:
                    alist.xusagelbl = _T("{Costs}");
                    alist.xproductionlbl = _T("{Revenue}");
                    alist.xusagetotallbl = _T("{Total costs}");
                    alist.xproductiontotallbl = _T("{Total revenue}");
                    alist.ylbl = _T("{€}") + (scale > 1 ? string.Format(" (x {0})", 1 / scale) : "");
                    // For costs the decimals are capped at 2. Starting maxv at 1 makes the axis
                    // top at least 1, since AddLayer only raises it.
                    if (precision > 2)
                    {
                        precision = 2;
                        maxv = 1;
                    }
                    break;
                case PWEnum.LogViewType.Emission:
                    alist.xusagelbl = "<*block*>" + _T("{CO<*sub*>2<*/*> emission}");
                    alist.xusagetotallbl = "<*block*>" + _T("{Total CO<*sub*>2<*/*> emission}");
                    alist.ylbl = "<*block*>" + _T("{kgCO<*sub*>2<*/*>}") + (scale > 1 ? string.Format(" (x {0})", 1 / scale) : "");
                    break;
                default:
                    alist.xusagelbl = _T("{Usage}");
                    alist.xproductionlbl = _T("{Production}");
                    alist.xusagetotallbl = _T("{Total usage}");
                    alist.xproductiontotallbl = _T("{Total production}");
                    alist.ylbl = "<*block*>" + _T(energytitle) + (scale > 1 ? string.Format(" (x {0})", 1 / scale) : "");
                    break;
            }

            // Each legend label carries the source its values came from: the "peak" labels name
            // clist's source and the "offpeak" labels name alist's.
            alist.xusageoffpeaklbl = string.Format("{0} {1}", alist.xusagelbl, alist.sourcename);
            alist.xusagepeaklbl = string.Format("{0} {1}", alist.xusagelbl, clist.sourcename);
            alist.xproductionoffpeaklbl = string.Format("{0} {1}", alist.xproductionlbl, alist.sourcename);
            alist.xproductionpeaklbl = string.Format("{0} {1}", alist.xproductionlbl, clist.sourcename);
            // Same value format as CreateXY, for example "{value|2,.}" with decimals and the
            // culture's separators.
            alist.valueformat = "{value|" + precision + CultureInfo.CurrentUICulture.NumberFormat.NumberGroupSeparator[0] + CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator[0] + "}";

            // create x-axis labels
            if (clist.resolution == PWEnum.LogPeriodType.Hour)
            {
                // Same snapping of hourly label steps as in CreateXY.
                switch (xinterval)
                {
                    case 9: case 10: case 11: case 12: xinterval = 12; break;
                    case 6: case 7: case 8: xinterval = 6; break;
                    case 5: xinterval = 4; break;
                    default:
                        if (xinterval > 12)
                            xinterval = Math.Max(24, 24 * ((4 + xinterval) / 24));
                        break;
                }
            }

            // proper usage, production, and peaks coloring scheme
            int aColor = colorscheme["usage"];
            // Usage and peak-usage colours mark the usage group, and production colours the
            // production group.
            int cColor = colorscheme["production"];
            int apeakColor = colorscheme["peakusage"];
            int cPeakColor = colorscheme["peakproduction"];

            // Create a XYChart object
            XYChart c = new XYChart(width, height);
            InitLanguage(c);

            // transparent colors
            int backgroundcolor = colorscheme["background"];
            // Same transparent-background handling as in CreateXY.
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
            if (!string.IsNullOrEmpty(alist.title))
                c.addTitle(alist.title, "Tahoma Bold", 10).setMargin(7);

            // Add a legend box below the plot area. Set the background and border color to
            // transparent.
            if (showlegend)
            {
                // The legend moves up 15 px when both sides will be listed with bars.
                LegendBox b = c.addLegend(x_margin, height - (y_margin + (!showbargroup && hasausage && hascusage ? 15 : -2)), false);
                b.setBackground(Chart.Transparent, Chart.Transparent);
                b.setFontColor(colorscheme["labels"]);
            }

            // Add a title to the y axis
            Axis ax = c.yAxis();
            // The axis scale is left until the layers have been added, because AddLayer gathers
            // the range from the data.
            ax.setLabelStyle("Tahoma", 8, colorscheme["labels"]);
            TextBox t = ax.setTitle(alist.ylbl);
            t.setFontStyle("Tahoma bold");
            t.setFontSize(9);
            ax.setLabelFormat(alist.valueformat);

            // Set the labels on the x axis. Rotate font so are no overlap
            Axis xax = c.xAxis();
            xax.setLabels(labels);
            xax.setLabelStyle("Tahoma", 8, colorscheme["labels"], rotatedxlabels ? 90 : 0);
            xax.setLabelStep(xinterval);

            // Narrow slots get one line layer with up to four series, one per list and side.
            if (showbargroup)
            {
                // Add a line layer to the chart
                LineLayer layer = c.addLineLayer2();
                layer.setLineWidth(2);

                // Add the data sets to the line layer
                if (hasausage)
                {
                    // Each call adds a series and widens minv and maxv to its values.
                    AddLayer(layer, ausagedata, aColor, alist.xusagepeaklbl, ref minv, ref maxv);
                    AddLayer(layer, ausagepeakdata, apeakColor, alist.xusageoffpeaklbl, ref minv, ref maxv);
                }
                if (hascusage)
                {
                    AddLayer(layer, cusagedata, cColor, alist.xproductionpeaklbl, ref minv, ref maxv);
                    AddLayer(layer, cusagepeakdata, cPeakColor, alist.xproductionoffpeaklbl, ref minv, ref maxv);
                }
            }
            else
            {
                // label offset
				if (alist.resolution == PWEnum.LogPeriodType.Hour)
				{
					// Moves labels and ticks half a slot left so each tick marks the start of an
					// hour.
					xax.setLabelOffset(-0.5);
					xax.setTickOffset(-0.5);
				}

                // Add a bar layer to the chart
                BarLayer layer = c.addBarLayer2(Chart.Overlay, 0);
                layer.setBarWidth((int)(barWidth * 0.75));

                // Add the data sets to the bar layer
                if (hasausage)
                {
                    // The usage group overlays clist usage with alist usage.
                    layer.addDataGroup();
                    AddLayer(layer, ausagedata, aColor, alist.xusagepeaklbl, ref minv, ref maxv);
                    AddLayer(layer, ausagepeakdata, apeakColor, alist.xusageoffpeaklbl, ref minv, ref maxv);
                }
                if (hascusage)
                {
                    layer.addDataGroup();
                    AddLayer(layer, cusagedata, cColor, alist.xproductionpeaklbl, ref minv, ref maxv);
                    AddLayer(layer, cusagepeakdata, cPeakColor, alist.xproductionoffpeaklbl, ref minv, ref maxv);
                }
            }
            // The axis uses the raw range gathered from the data, not GetMaxY rounding. A top of
            // exactly 10 gets ticks of 1.
            if (maxv == 10)
                ax.setLinearScale(minv, maxv, 1, 1);
            else
                ax.setLinearScale(minv, maxv);

            return c;
        }

        /// <summary>
        /// Takes the base Layer type so both line and bar layers can use it. It adds the series,
        /// then widens minv and maxv to every value in it. NaN never compares greater or smaller,
        /// so it leaves the range unchanged. The range starts from the caller's values, 0 or 1.
        /// </summary>
        private static void AddLayer(Layer layer, double[] data, int color, string label, ref double minv, ref double maxv)
        {
            layer.addDataSet(data, color, label);
            for (int i = data.Length - 1; i >= 0; i--)
            {
                double v = data[i];
                if (v > maxv) maxv = v;
                if (v < minv) minv = v;
            }
        }
    }
}
