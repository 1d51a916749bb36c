using System;
using System.Collections;
using System.IO;
using System.Net;
using Valnelix.Net;
using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Objects;
using Valnelix.Net.PTE.Parser;
using Xunit;

namespace Valnelix.Tests.Net
{
    /// <summary>
    /// PteParser templates, rendered with the temp folder as the script folder.
    /// </summary>
    public class PteParserTests : IDisposable
    {
        private readonly Loopback _lb = new Loopback();

        public void Dispose()
        {
            _lb.Dispose();
        }

        private PteParser NewParser(HttpListenerContext ctx = null)
        {
            // Paths given to include, library and file are relative to _lb.Dir. ctx stays null
            // when no request is served.
            return new PteParser(ctx, "test", _lb.Dir, Path.Combine(_lb.Dir, "page.pte"), null);
        }

        private string Render(string source)
        {
            // Exit comes before Flush: an unclosed block is reported by it into the output that
            // Flush returns.
            PteParser parser = NewParser();
            parser.Parse(source);
            parser.Exit();
            return parser.Flush();
        }

        [Fact]
        public void RendersExpressionsAndVariables()
        {
            // $b = 2 * 3 + 1 = 7. (1 + 4) / 2 gives 2.5, so division does not drop the fraction.
            Assert.Equal("a=2 b=7 x7 true 2.5",
                Render("<% $a = 2; $b = $a * 3 + 1 %>a=<%= $a %> b=<%= $b %> <%= \"x\" + $b %> <%= $b > $a && !($a == 3) %> <%= (1 + 4) / 2 %>"));
            // The format applies to $n and renders 7 as 007. The literal 7 keeps its plain form.
            Assert.Equal("007 7", Render("<% format \"Float.n\" AS \"{0:000}\"; $n = 7 %><%= $n %> <%= 7 %>"));
            // A variable never set renders as "Undefined", not as an empty string.
            Assert.Equal("text, Undefined", Render("<% $s = 'text' %><%= $s %>, <%= $nothing %>"));
        }

        [Fact]
        public void RunsLoopsAndBranches()
        {
            // $_Index counts from 0.
            Assert.Equal("0:a 1:b 2:c ",
                Render("<% foreach array('a', 'b', 'c') as $v %><%= $_Index %>:<%= $v %> <% /foreach %>"));
            // 2 is skipped by continue and the loop ends at 4, which leaves 1 and 3.
            Assert.Equal("1,3,",
                Render("<% foreach array(1, 2, 3, 4, 5) as $v %><% if $v == 2 %><% continue %><% elseif $v == 4 %><% break %><% /if %><%= $v %>,<% /foreach %>"));
            Assert.Equal("012", Render("<% $i = 0 %><% while $i < 3 %><%= $i %><% $i += 1 %><% /while %>"));
            // Inside one block, statements are split by ";" or newlines, and "//" runs to the end
            // of the line. $i goes 1 to 5 with 3 skipped.
            Assert.Equal("1245", Render("<% $i = 0; while $i < 5; $i += 1 // next\nif $i == 3; continue; /if; echo $i; /while %>"));
            Assert.Equal("no", Render("<% if 1 > 2 %>yes<% else %>no<% /if %>"));
            // An empty array runs the body zero times.
            Assert.Equal("", Render("<% foreach array() as $v %>never<% /foreach %>"));
        }

        [Fact]
        public void CallsFunctionsDefinedInTheTemplate()
        {
            // fac recurses: 5 * 4 * 3 * 2 * 1 = 120.
            Assert.Equal("5 120",
                Render("<% function add($a, $b) %>return $a + $b;<% /function %>"
                     + "<% function fac($n) %>if $n < 2\nreturn 1\n/if\nreturn $n * fac($n - 1)<% /function %>"
                     + "<%= add(2, 3) %> <%= fac(5) %>"));
        }

        [Fact]
        public void IncludesFilesAndLibrariesOfTheScriptFolder()
        {
            Directory.CreateDirectory(Path.Combine(_lb.Dir, "inc"));
            File.WriteAllText(Path.Combine(_lb.Dir, "inc", "part.pte"), "[<%= $x %>]");
            File.WriteAllText(Path.Combine(_lb.Dir, "lib.pte"), "function twice($a)\nreturn $a * 2\n/function\n");
            // The included file sees the caller's $x. The library only defines twice, so it adds
            // no text.
            Assert.Equal("[in] 8", Render("<% $x = 'in' %><% include 'inc/part.pte' %> <% library 'lib.pte' %><%= twice(4) %>"));
        }

        [Fact]
        public void CallsEachScriptObject()
        {
            File.WriteAllText(Path.Combine(_lb.Dir, "data.txt"), "42");
            Hashtable settings = new Hashtable();
            settings["server.port"] = 8080;
            // system.setting reads from these settings.
            PWSystem.InitOnce(settings);

            Assert.Equal("true 42", Render("<%= file.exists('data.txt') %> <%= file.read('data.txt') %>"));
            // A space becomes "+" and "&" becomes "%26".
            Assert.Equal("a+b%26c", Render("<%= http.urlencode('a b&c') %>"));
            // Nothing listens on loopback port 1. A failed get yields empty text instead of an
            // exception.
            Assert.Equal("[]", Render("[<%= http.get('http://127.0.0.1:1/') %>]"));
            Assert.Equal("2.57 3", Render("<%= math.round(2.567, 2) %> <%= math.max(1, 3) %>"));
            // $m[1] is the first group. matches finds the two digits of 'a1b2'.
            Assert.Equal("12 2", Render("<% $m = regex.match('(\\d+)', 'ab12') %><%= $m[1] %> <%= regex.matches('\\d', 'a1b2').count %>"));
            Assert.Equal(DateTime.Now.Year + " 8080", Render("<%= system.now.year %> <%= system.setting('server.port') %>"));
        }

        [Fact]
        public void ServedPageReadsItsRequestAndKeepsSessionVariables()
        {
            _lb.Serve(delegate (HttpListenerContext ctx, string sessionid)
            {
                // Uses the served request and the session id that the server gives it.
                PteParser parser = new PteParser(ctx, sessionid, _lb.Dir, Path.Combine(_lb.Dir, "page.pte"), null);
                parser.Parse("<% $s = request.session\nif $s.containskey('n')\n$s['n'] = $s['n'] + 1\nelse\n$s['n'] = 1\n/if %>"
                           + "<%= request.method %> <%= request.get['x'] %> <%= $s['n'] %>");
                parser.Exit();
                return Loopback.Answer(ctx, parser.Flush());
            });
            // One container keeps the session cookie, so n counts 1 then 2. A new container starts
            // a new session at 1.
            CookieContainer cookies = new CookieContainer();
            Assert.Equal("GET 5 1", Get(_lb.Url("page.pte?x=5"), cookies));
            Assert.Equal("GET 6 2", Get(_lb.Url("page.pte?x=6"), cookies));
            Assert.Equal("GET 7 1", Get(_lb.Url("page.pte?x=7"), new CookieContainer()));
        }

        private static string Get(string url, CookieContainer cookies)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.CookieContainer = cookies;
            using (WebResponse res = req.GetResponse())
            using (StreamReader reader = new StreamReader(res.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void ScriptErrorsReportTheirLine()
        {
            PteException ex = Assert.Throws<PteException>(() => NewParser().Parse("<%\n$a = 1\n$b = nosuch($a)\n%>"));
            Assert.Contains("Line 3", ex.Message);
            Assert.Contains("nosuch", ex.Message);

            ex = Assert.Throws<PteException>(() => NewParser().Parse("<% $a = 'x'\n$b = $a.nomember %>"));
            Assert.Contains("Line 2", ex.Message);

            // An unclosed block is not thrown. Its message ends the rendered output.
            Assert.EndsWith("Missing closing /IF, /WHILE or /FOREACH", Render("<% if true %>open"));
        }
    }
}
