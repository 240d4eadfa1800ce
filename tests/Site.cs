/*
 * Launches the web site under test by running run.sh in bash over a temporary copy of its source
 * web root, then offers helpers to drive it over HTTP and to query its SQLite files. The
 * constructor copies the root, patches web.config, picks a port, starts the process and polls
 * until it answers. The Root and Port it sets are shared by the client, SQL and cleanup helpers.
 * Dispose stops the process and deletes the copy, so each instance needs disposing after use.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace FlashV4.Tests
{
    /// <summary>
    /// Starts the site the README's way (run.sh) over a temporary copy of the web root with fresh
    /// databases, on a free port. Settings passed in change only the copy's web.config.
    /// </summary>
    public class Site : IDisposable
    {
        public static readonly string Top = FindTop();
        public readonly string Root;
        public readonly int Port;
        private readonly Process proc;

        public Site() : this(null) { }

        public Site(IDictionary<string, string> settings)
        {
            // A new GUID per instance gives each site its own directory, so parallel sites do not
            // share files or databases.
            Root = Path.Combine(Path.GetTempPath(), "flashv4-site-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(Top, "002_FlashV4", "src"), Root);
            if (settings != null)
            {
                string cfg = Path.Combine(Root, "web.config");
                XDocument doc = XDocument.Load(cfg);
                foreach (var kv in settings)
                    doc.Root.Element("appSettings").Elements("add").First(e => (string)e.Attribute("key") == kv.Key).SetAttributeValue("value", kv.Value);
                doc.Save(cfg);
            }
            Port = FreePort();
            var psi = new ProcessStartInfo("bash", Path.Combine(Top, "run.sh") + " " + Port)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            // run.sh gets the port as its argument and the copy's location through WEBROOT.
            psi.EnvironmentVariables["WEBROOT"] = Root;
            proc = Process.Start(psi);
            // The empty handlers with BeginOutputReadLine and BeginErrorReadLine keep draining the
            // redirected streams, so the child cannot block on a full pipe.
            proc.OutputDataReceived += (s, e) => { };
            proc.ErrorDataReceived += (s, e) => { };
            proc.BeginOutputReadLine();
            proc.BeginErrorReadLine();
            HttpClient c = NewClient();
            // Polls up to 120 times with 500 ms pauses, roughly a minute plus request time, before
            // giving up.
            for (int i = 0; i < 120; i++)
            {
                try
                {
                    // Any reply except 502 counts as started; refused connections surface from
                    // Result as AggregateException and are retried.
                    if (c.GetAsync("/GetCode.aspx").Result.StatusCode != HttpStatusCode.BadGateway) return;
                }
                catch (AggregateException) { }
                Thread.Sleep(500);
            }
            // Cleans up the process and copy before throwing, since a caller never receives the
            // half-built object to dispose.
            Dispose();
            throw new Exception("site did not start");
        }

        /// <summary>A browser of its own: cookies (the session) kept, redirects not followed.</summary>
        public HttpClient NewClient()
        {
            // Automatic redirects are off so tests see the 3xx response and its Location
            // themselves.
            var h = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false };
            return new HttpClient(h) { BaseAddress = new Uri("http://127.0.0.1:" + Port + "/"), Timeout = TimeSpan.FromSeconds(120) };
        }

        public string Get(HttpClient c, string path)
        {
            return c.GetAsync(path).Result.Content.ReadAsStringAsync().Result;
        }

        public string Post(HttpClient c, string path, IDictionary<string, string> form)
        {
            return c.PostAsync(path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts a Web Forms page back: its hidden fields from html, then the given fields.</summary>
        public string PostBack(HttpClient c, string path, string html, IDictionary<string, string> fields)
        {
            var form = new Dictionary<string, string>();
            // Matches only hidden inputs whose attributes appear in the order type, name, id,
            // value, and HTML-decodes each value before posting it.
            foreach (Match m in Regex.Matches(html, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
                form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            // Applied after the hidden fields, so a given field overrides a hidden one with the
            // same name.
            foreach (var kv in fields) form[kv.Key] = kv.Value;
            return Post(c, path, form);
        }

        /// <summary>Runs SQL with @p0.. parameters on the copy's "db" or "data" database.</summary>
        public object Sql(string db, string sql, params object[] args)
        {
            using (var conn = new SQLiteConnection("data source=" + Path.Combine(Root, "App_Data", db + ".db")))
            {
                conn.Open();
                var cmd = new SQLiteCommand(sql, conn);
                // Arguments bind by position: Sql("db", "select v from t where id=@p0", 5) binds 5
                // to @p0, and the first column of the first row is returned.
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
                return cmd.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            // Sends SIGTERM through kill and waits up to ten seconds; failures are swallowed so
            // the directory delete still runs.
            try { Process.Start("kill", "-TERM " + proc.Id).WaitForExit(); proc.WaitForExit(10000); } catch { }
            try { Directory.Delete(Root, true); } catch { }
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from))
                if (!f.EndsWith(".db") && !f.EndsWith(".cs")) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from))
                if (Path.GetFileName(d) != "obj") Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        private static int FreePort()
        {
            // Port 0 makes the system choose a free loopback port, which is read back and released
            // for run.sh to bind.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static string FindTop()
        {
            // Walks up from the test binaries' folder until a directory holding run.sh is found.
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(d, "run.sh"))) d = Path.GetDirectoryName(d);
            return d;
        }
    }
}
