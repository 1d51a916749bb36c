using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Valnelix.PWChart;
using Valnelix.Util;
using Valnelix.Util.PWEnum;
using Xunit;

namespace Valnelix.Tests.Charts
{
    public class PWGraphTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, which
        /// Dispose removes with all its files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "pwgraph_" + Guid.NewGuid().ToString("N"));

        public PWGraphTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string File(string name)
        {
            return Path.Combine(_dir, name);
        }

        /// <summary>
        /// The totals and maxvalue are kept in step with the items. For example, i = 9 gives usage
        /// 0.2 + 4 × 0.1 = 0.6 and peak 0.3, so maxvalue is 0.9 once n ≥ 10.
        /// </summary>
        private static PWFormattedLogDataList LogData(LogViewType view, DateTime start, int n)
        {
            PWFormattedLogDataList l = new PWFormattedLogDataList(LogPeriodType.Hour, view, LogDataType.Electricity);
            for (int i = 0; i < n; i++)
            {
                PWFormattedLogData d = new PWFormattedLogData(LogDataType.Electricity);
                d.date = start.AddHours(i);
                d.index = 0;
                d.usage = 0.2 + (i % 5) * 0.1;
                d.peakusage = i % 3 == 0 ? 0.3 : 0;
                d.production = i % 4 == 0 ? 0.4 : 0;
                d.costs = d.usage * 0.25;
                d.peakcosts = d.peakusage * 0.3;
                d.revenue = d.production * 0.1;
                d.co2emission = d.usage * 0.5;
                d.peakco2emission = d.peakusage * 0.5;
                l.list.Add(d);
                l.totalusage += d.usage;
                l.totalpeakusage += d.peakusage;
                l.totalproduction += d.production;
                l.totalcosts += d.costs;
                l.totalpeakcosts += d.peakcosts;
                l.totalrevenue += d.revenue;
                l.totalemission += d.co2emission;
                l.totalpeakemission += d.peakco2emission;
                l.maxvalue = Math.Max(l.maxvalue, d.usage + d.peakusage);
            }
            l.firstdate = start;
            // The last date is the last item's hour: 24 points from midnight end at 23:00 that
            // day.
            l.lastdate = start.AddHours(n - 1);
            l.title = "Report";
            return l;
        }

        private static Bitmap Load(string path)
        {
            // The image is copied into a new Bitmap, so the stream can close and the file can be
            // overwritten or deleted afterwards.
            using (FileStream fs = System.IO.File.OpenRead(path))
            using (Image img = Image.FromStream(fs))
                return new Bitmap(img);
        }

        /// <summary>Pixels whose colour is within a small distance of rgb.</summary>
        private static int Count(Bitmap bmp, int rgb)
        {
            // Only R, G and B of c are compared; the alpha that comes from the int is not used.
            Color c = Color.FromArgb(rgb);
            int n = 0;
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                {
                    Color p = bmp.GetPixel(x, y);
                    // Near-transparent pixels are skipped, and a summed difference below 24 allows
                    // for antialiasing. For example, (0xAA, 0x28, 0x21) against 0xA42221 gives 6 +
                    // 6 + 0 = 12, which counts.
                    if (p.A > 200 && Math.Abs(p.R - c.R) + Math.Abs(p.G - c.G) + Math.Abs(p.B - c.B) < 24) n++;
                }
            return n;
        }

        private static void AssertChart(string path, int width, int height, params int[] colors)
        {
            using (Bitmap bmp = Load(path))
            {
                Assert.Equal(width, bmp.Width);
                Assert.Equal(height, bmp.Height);
                foreach (int rgb in colors)
                    Assert.True(Count(bmp, rgb) > 20, string.Format("colour {0:X6} missing", rgb));
            }
        }

        [Theory]
        [InlineData(LogViewType.Usage, 24)]
        [InlineData(LogViewType.Costs, 24)]
        [InlineData(LogViewType.Emission, 24)]
        [InlineData(LogViewType.Usage, 300)]
        public void UsageCostAndEmissionChartsAreSavedAsPng(LogViewType view, int points)
        {
            // 24 hours give bars, 300 hours on 520 px give lines.
            string path = File("xy.png");
            Assert.True(PWGraph.SaveXYGraph(path, LogData(view, new DateTime(2024, 3, 5), points), 600, 400, true, 1, null));
            AssertChart(path, 600, 400, 0xA42221);
        }

        [Fact]
        public void ComparisonChartPadsBothListsToTheSameDates()
        {
            PWFormattedLogDataList a = LogData(LogViewType.Usage, new DateTime(2024, 3, 5, 2, 0, 0), 10);
            PWFormattedLogDataList c = LogData(LogViewType.Usage, new DateTime(2024, 3, 5), 8);
            string path = File("cmp.png");
            Assert.True(PWGraph.SaveComparativeXY(path, a, c, 500, 300, true, 1, null));
            AssertChart(path, 500, 300, 0xA42221, 0x8DC78F);
            // The main list covers 02:00–11:00 and the comparison 00:00–07:00. Their union,
            // 00:00–11:00, is 12 hours, and both lists are padded in place to it.
            Assert.Equal(12, a.list.Count);
            Assert.Equal(12, c.list.Count);
            for (int i = 0; i < 12; i++)
                Assert.Equal(a.list[i].date, c.list[i].date);

            // a comparison that lies wholly before the main list
            a = LogData(LogViewType.Usage, new DateTime(2024, 3, 5), 4);
            c = LogData(LogViewType.Usage, new DateTime(2024, 3, 1), 3);
            Assert.True(PWGraph.SaveComparativeXY(path, a, c, 500, 300, true, 1, null));
            Assert.Equal(a.list.Count, c.list.Count);
            for (int i = 0; i < a.list.Count; i++)
                Assert.Equal(a.list[i].date, c.list[i].date);
        }

        [Fact]
        public void ClimateChartDrawsTemperatureAndHumidity()
        {
            // The web server asks for Climate1, the reports screen for ClimateChart.
            PWFormattedEnvironmentDataList l = new PWFormattedEnvironmentDataList(LogDataType.Climate1, 48);
            l.viewtype = LogViewType.Climate1;
            l.resolution = LogPeriodType.Hour;
            for (int i = 0; i < 48; i++)
            {
                PWFormattedEnvironmentData d = new PWFormattedEnvironmentData(LogDataType.Climate1, new DateTime(2024, 3, 5).AddHours(i));
                // Hour 20 has no reading; the chart must still render around the NaN.
                d.temperature = i == 20 ? double.NaN : 18 + 3 * Math.Sin(i / 4.0);
                d.humidity = i == 20 ? double.NaN : 55 + 10 * Math.Cos(i / 5.0);
                l.list.Add(d);
            }
            string path = File("climate.png");
            Assert.True(PWGraph.SaveClimateXYGraph(path, l, 600, 400, true, 1, null));
            AssertChart(path, 600, 400, 0x800000, 0x000080);
        }

        [Fact]
        public void OccupationChartDrawsBars()
        {
            PWFormattedMinutesDataList l = new PWFormattedMinutesDataList(LogDataType.Occupation, 24);
            l.viewtype = LogViewType.OccupationChart;
            l.resolution = LogPeriodType.Hour;
            for (int i = 0; i < 24; i++)
            {
                PWFormattedMinutesData d = new PWFormattedMinutesData(LogDataType.Occupation);
                d.logdate = new DateTime(2024, 3, 5).AddHours(i);
                d.minutes = (i * 7) % 60;
                // Occupation is the share of the hour in percent: at i = 5, 35 minutes gives 58.3.
                d.occupation = d.minutes * 100.0 / 60;
                l.list.Add(d);
            }
            // maxvalue is set by hand, because the loop fills only the items.
            l.maxvalue = 100;
            string path = File("occupation.png");
            Assert.True(PWGraph.CreateOccupationXY(l, 400, 300, true, null).makeChart().outImage(path));
            AssertChart(path, 400, 300, 0x008080);
        }

        [Fact]
        public void GanttChartDrawsOnPeriodsPerName()
        {
            DateTime day = new DateTime(2024, 3, 5);
            PWFormattedOnOffDataList l = new PWFormattedOnOffDataList(LogPeriodType.Hour, LogViewType.Gantt, LogDataType.OnOff | LogDataType.Presumption);
            // A name with a line break must still draw as a row label.
            string[] names = { "Hall\nMotion", "Kitchen" };
            for (int r = 0; r < names.Length; r++)
            {
                List<PWFormattedOnOffData> periods = new List<PWFormattedOnOffData>();
                // Row 0 gets periods at hours 1, 5, 9, 13, 17 and 21, and row 1 at 2, 6, 10, 14
                // and 18, each two hours long. The periods after hour 16 are marked special.
                for (int h = 1 + r; h < 22; h += 4)
                {
                    PWFormattedOnOffData d = new PWFormattedOnOffData(LogDataType.OnOff);
                    d.ondate = day.AddHours(h);
                    d.offdate = day.AddHours(h + 2);
                    d.minutes = 120;
                    d.special = h > 16 ? 1 : 0;
                    periods.Add(d);
                }
                l.list[names[r]] = periods;
            }
            l.firstdate = day;
            l.lastdate = day;
            l.legend.Add("On");
            l.legend.Add("Presumed on");
            l.legend.Add("No data yet");
            l.title = "Movement";
            string path = File("gantt.png");
            Assert.True(PWGraph.SaveCreateGantt(path, l, 600, 300, true, 1, null));
            AssertChart(path, 600, 300, 0x008080, 0x7FBFBF);
        }

        [Fact]
        public void ChartsWithoutDataStillRender()
        {
            Assert.True(PWGraph.SaveXYGraph(File("a.png"), null, 300, 200, true, 1, null));
            // This covers an empty main list with no comparison list at all.
            Assert.True(PWGraph.SaveComparativeXY(File("b.png"), new PWFormattedLogDataList(LogDataType.Electricity, 0), null, 300, 200, true, 1, null));
            Assert.True(PWGraph.SaveClimateXYGraph(File("c.png"), null, 300, 200, true, 1, null));
            Assert.True(PWGraph.SaveCreateGantt(File("d.png"), null, 300, 200, true, 1, null));
            foreach (string f in new string[] { "a.png", "b.png", "c.png", "d.png" })
                AssertChart(File(f), 300, 200, 0x000000);
        }

        [Fact]
        public void ZoomScalesTheFileAndATransparentBackgroundStaysTransparent()
        {
            string path = File("zoom.png");
            // An existing file at the path is overwritten.
            System.IO.File.WriteAllText(path, "old");
            Dictionary<string, int> colors = new Dictionary<string, int>();
            // A background of -1 gives a transparent background, checked at pixel (1,1).
            colors["background"] = -1;
            Assert.True(PWGraph.SaveXYGraph(path, LogData(LogViewType.Usage, new DateTime(2024, 3, 5), 24), 400, 300, false, 1.5, colors));
            // Zoom 1.5 scales 400×300 to 600×450.
            AssertChart(path, 600, 450, 0xA42221);
            using (Bitmap bmp = Load(path))
                Assert.Equal(0, bmp.GetPixel(1, 1).A);
        }

        [Fact]
        public void SaveReportsFailureInsteadOfThrowing()
        {
            // The folder does not exist: saving returns false and leaves no file.
            string path = Path.Combine(_dir, "missing", "x.png");
            Assert.False(PWGraph.SaveXYGraph(path, LogData(LogViewType.Usage, new DateTime(2024, 3, 5), 24), 400, 300, false, 1, null));
            Assert.False(System.IO.File.Exists(path));
        }

        [Fact]
        public void IntervalsUpToAWeekAreMinutesMonthAndYearFollowTheCalendar()
        {
            DateTime jan31 = new DateTime(2024, 1, 31, 10, 0, 0);
            Assert.Equal(jan31.AddHours(1), PWGraph.AddInterval(jan31, LogPeriodType.Hour));
            Assert.Equal(jan31.AddDays(7), PWGraph.AddInterval(jan31, LogPeriodType.Week));
            // Month follows the calendar: 31 January 2024 plus a month clamps to 29 February, a
            // leap day.
            Assert.Equal(new DateTime(2024, 2, 29, 10, 0, 0), PWGraph.AddInterval(jan31, LogPeriodType.Month));
            Assert.Equal(new DateTime(2025, 1, 31, 10, 0, 0), PWGraph.AddInterval(jan31, LogPeriodType.Year));
            Assert.Equal(jan31, PWGraph.AddInterval(jan31, LogPeriodType.HalfHour));
        }
    }
}
