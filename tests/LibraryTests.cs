/*
 * Calls the Utility classes directly and checks their results: encryption and digests, the SQLite
 * helper, error logs, registry, mail, watermarks, language templates, text helpers. Domain writes
 * a config file into a temp folder and creates an AppDomain that reads it, so static fields filled
 * once from settings start fresh per test case. Run passes a step into that domain as data, runs
 * it there and brings back its string. Tests needing a web host, an SMTP server or GDI+ set up
 * their own process, folder or application.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using Utility;
using Utility.Consoles;
using Utility.DB;
using Utility.ID;
using Utility.Lang;
using Utility.Other;
using Utility.UBB;
using Xunit;
using E = Utility.Encryption.Encryption;

namespace FlashV4.Tests
{
    /// <summary>
    /// The library calls the site does not make, run through the library's own classes.
    /// Settings the library reads once into static fields are given to a fresh AppDomain (Domain below).
    /// </summary>
    public class LibraryTests
    {
        /// <summary>An AppDomain whose config file holds the given appSettings ({dir} = its own temp folder) and other sections;
        /// Run executes a step (a lambda capturing nothing) in it and returns its text.</summary>
        private sealed class Domain : IDisposable
        {
            /// <summary>
            /// A unique folder per domain, ending in "/", so Dir + "app.config" and settings built
            /// from {dir} join without a separator.
            /// </summary>
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "flashv4-lib-" + Guid.NewGuid().ToString("N")) + "/";
            private readonly AppDomain d;

            public Domain(string appSettings, string rest = "")
            {
                Directory.CreateDirectory(Dir);
                // {dir} is replaced only in appSettings; rest is added as further sections, such
                // as connectionStrings or system.net.
                File.WriteAllText(Dir + "app.config", "<configuration><appSettings>" + appSettings.Replace("{dir}", Dir)
                    + "</appSettings>" + rest + "</configuration>");
                // Same ApplicationBase as the tests so the same assemblies load; ConfigurationFile
                // makes ConfigurationManager in that domain read the file just written.
                d = AppDomain.CreateDomain("lib", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = Dir + "app.config" });
                // Read back by the static Dir property, which only has a value inside such a
                // domain.
                d.SetData("dir", Dir);
            }

            public string Run(Func<string> step)
            {
                d.SetData("step", step);
                // The callback captures nothing either: it fetches the step from the domain's
                // data, runs it there, and stores the string under "r" for the caller to read.
                d.DoCallBack(() => AppDomain.CurrentDomain.SetData("r", ((Func<string>)AppDomain.CurrentDomain.GetData("step"))()));
                return (string)d.GetData("r");
            }

            public void Dispose()
            {
                // The domain is unloaded before its folder is deleted.
                AppDomain.Unload(d);
                Directory.Delete(Dir, true);
            }
        }

        private static string Dir { get { return (string)AppDomain.CurrentDomain.GetData("dir"); } }

        /// <summary>
        /// Sends Console output to a StringWriter while a runs and returns what was written.
        /// </summary>
        private static string ConsoleOut(Action a)
        {
            var w = new StringWriter();
            System.Console.SetOut(w);
            a();
            return w.ToString();
        }

        private static string Failed(Func<string> f)
        {
            // A CryptographicException becomes null, so NotEqual(s, …) holds whether a failed
            // decryption throws or returns other text.
            try { return f(); } catch (CryptographicException) { return null; }
        }

        [Fact]
        public void Encryption_RoundTrips()
        {
            const string s = "data source=/srv/flash.db;version=3";
            Assert.Equal(s, E.Base64_Decrypt(E.Base64_Encrypt(s, true), true));
            Assert.Equal(s, E.Base64_Decrypt(E.Base64_Encrypt(s, false), false));
            // Base64 only round-trips when the flag given to decode matches the one used to
            // encode.
            Assert.NotEqual(s, Failed(() => E.Base64_Decrypt(E.Base64_Encrypt(s, false), true)));
            Assert.Equal("5ri45oiPIGdhbWU=", E.Base64_Encrypt("游戏 game"));
            Assert.Equal("游戏 game", E.Base64_Decrypt("5ri45oiPIGdhbWU="));
            string v = E.Vector_Encrypt(s, "key1");
            // Two encryptions of the same text differ, yet each still decrypts to s with the same
            // key.
            Assert.NotEqual(v, E.Vector_Encrypt(s, "key1"));
            Assert.Equal(s, E.Vector_Decrypt(v, "key1"));
            Assert.NotEqual(s, Failed(() => E.Vector_Decrypt(v, "key2")));
            Assert.Equal(s, E.Des_Decrypt(E.Des_Encrypt(s, "k"), "k"));
            Assert.Equal(s, E.Des_Decrypt(E.Des_Encrypt(s, "k", "iv"), "k", "iv"));
            // Giving an IV changes the DES output for the same key.
            Assert.NotEqual(E.Des_Encrypt(s, "k"), E.Des_Encrypt(s, "k", "iv"));
            Assert.NotEqual(s, Failed(() => E.Des_Decrypt(E.Des_Encrypt(s, "k"), "other")));
            Assert.Equal(s, E.Des_Decrypt(E.Des_Encrypt(s, "游戏密钥", "向量"), "游戏密钥", "向量"));
        }

        // Digests of "abc" (FIPS 180 / RFC 1321); each has bytes below 16 (01, 06, 0a), written with both hex digits.
        [Fact]
        public void Encryption_Digests()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", E.MD5("abc"));
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", E.SHA1("abc"));
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", E.SHA256("abc"));
            Assert.Equal("ddaf35a193617abacc417349ae20413112e6fa4e89a97ea20a9eeee64b55d39a2192992a274fc1a836ba3c23a3feebbd454d4423643ce80e2a9ac94fa54ca49f", E.SHA512("abc"));
            // FormsAuthentication puts Mono's web configuration in place of the domain's: run it in a domain of its own.
            using (var d = new Domain(""))
                Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D 900150983CD24FB0D6963F7D28E17F72", d.Run(() => E.HashPassword("abc", "sha1") + " " + E.HashPassword("abc", "md5")));
        }

        // The SqLite connection string stored encrypted, decoded per the Encrypt setting.
        [Fact]
        public void SQLiteHelper_DecodesConnectionString()
        {
            const string cs = "data source=:memory:";
            const string key = "YOUR_VECTOR_KEY"; // the key SQLiteHelper ships with
            // Each encoding gets its own domain with matching Encrypt and SqLite entries, so the
            // connection string read once in one case cannot carry over to the next.
            foreach (var stored in new[] { new[] { "Base64", E.Base64_Encrypt(cs, true) }, new[] { "Vector", E.Vector_Encrypt(cs, key) } })
                using (var d = new Domain("<add key=\"Encrypt\" value=\"" + stored[0] + "\" />",
                    "<connectionStrings><add name=\"SqLite\" connectionString=\"" + stored[1] + "\" /></connectionStrings>"))
                    Assert.Equal(cs, d.Run(() => SQLiteHelper.ConnectionString));
        }

        // The transaction overload leaves the commit to its caller, so a rollback undoes every statement.
        [Fact]
        public void SQLiteHelper_KeepsCallersTransaction()
        {
            using (var conn = new SQLiteConnection("data source=:memory:"))
            {
                // The connection overload opens the in-memory database, which lives only as long
                // as this connection.
                SQLiteHelper.ExecuteNonQuery(conn, CommandType.Text, "create table t (n int)");
                using (SQLiteTransaction tx = conn.BeginTransaction())
                {
                    SQLiteHelper.ExecuteNonQuery(tx, CommandType.Text, "insert into t values (1)");
                    SQLiteHelper.ExecuteNonQuery(tx, CommandType.Text, "insert into t values (2)");
                    // Rolling back through the caller's transaction must undo both inserts, so the
                    // count is 0; SQLite's count is a long, hence 0L.
                    tx.Rollback();
                }
                Assert.Equal(0L, SQLiteHelper.ExecuteScalar(conn, CommandType.Text, "select count(*) from t"));
            }
        }

        // ErrorSaveType picks the log; each day's file reads back.
        // Entries logged at once by several requests are all kept.
        [Fact]
        public void ErrorHandler_WritesDailyLog()
        {
            // {0} is the save type and {1} the console flag; {{dir}} survives string.Format as
            // {dir}, which Domain then replaces with its folder.
            const string settings = "<add key=\"ErrorSaveType\" value=\"{0}\" /><add key=\"ErrorLogFile\" value=\"{{dir}}\" /><add key=\"ErrorToConsole\" value=\"{1}\" />";
            using (var d = new Domain(string.Format(settings, "TXT", "true")))
            {
                // Run returns one string, so the file text and console echo are joined with \0 and
                // split back here.
                string[] r = d.Run(() =>
                {
                    string echo = ConsoleOut(() =>
                    {
                        try { throw new InvalidOperationException("boom"); }
                        catch (Exception ex) { ErrorHandler.ErrTarget.SaveExceptionToLog(ex, "opt1", "opt2"); }
                        ErrorHandler.ErrTarget.SaveExceptionToLog("plain message");
                    });
                    return File.ReadAllText(Dir + "ErrLog" + DateTime.Now.ToString("yyyyMMdd") + ".txt") + "\0" + echo;
                }).Split('\0');
                Assert.Contains("Error_Type: System.InvalidOperationException", r[0]);
                Assert.Contains("Error_Description: boom", r[0]);
                Assert.Contains("Error_Caused_By_Method: Void <ErrorHandler_WritesDailyLog>", r[0]);
                Assert.Contains("Optional_Text_2: opt2", r[0]);
                Assert.Contains("Error_Description: plain message", r[0]);
                // r[1] is the console echo, present because ErrorToConsole is true.
                Assert.Contains("Error_Description: plain message", r[1]);
                // 100 is 4 threads times 25 entries: every concurrent entry must be in the file.
                Assert.Equal("100", d.Run(() =>
                {
                    LogAtOnce();
                    return Regex.Matches(File.ReadAllText(Dir + "ErrLog" + DateTime.Now.ToString("yyyyMMdd") + ".txt"), "Error_Description: busy").Count.ToString();
                }));
            }
            // A second domain selects the XML sink with the console off, since ErrorHandler reads
            // its settings once.
            using (var d = new Domain(string.Format(settings, "XML", "false")))
            {
                string r = d.Run(() =>
                {
                    ErrorHandler.ErrTarget.SaveExceptionToLog(new InvalidOperationException("boom"), "opt1", "opt2");
                    ErrorHandler.ErrTarget.SaveExceptionToLog("plain message");
                    var ds = new DataSet();
                    ds.ReadXml(Dir + "ErrLog" + DateTime.Now.ToString("yyyyMMdd") + ".xml");
                    return string.Join("|", ds.Tables[0].Rows.Cast<DataRow>().Select(row => row["Error_Type"] + "," + row["Error_Description"] + "," + row["Optional_Text_1"]));
                });
                // Rows come in write order; the plain message has type "Error Message" and an
                // empty Optional_Text_1.
                Assert.Equal("System.InvalidOperationException,boom,opt1|Error Message,plain message,", r);
                Assert.Equal("100", d.Run(() =>
                {
                    LogAtOnce();
                    var ds = new DataSet();
                    ds.ReadXml(Dir + "ErrLog" + DateTime.Now.ToString("yyyyMMdd") + ".xml");
                    return ds.Tables[0].Select("Error_Description = 'busy'").Length.ToString();
                }));
            }
        }

        /// <summary>Requests share one handler: four threads log "busy" 25 times each at once.</summary>
        private static void LogAtOnce()
        {
            // All threads are created, then all started, then all joined, so the file is read only
            // after every entry is written.
            var ts = Enumerable.Range(0, 4).Select(i => new Thread(() => { for (int j = 0; j < 25; j++) ErrorHandler.ErrTarget.SaveExceptionToLog("busy"); })).ToArray();
            foreach (var t in ts) t.Start();
            foreach (var t in ts) t.Join();
        }

        // Mono keeps HKCU under the home directory.
        [Fact]
        public void RegistryHandler_WritesReadsDeletes()
        {
            // In a domain of its own: the binder tests' Web Forms controls put Mono's web configuration in place of this domain's.
            using (var d = new Domain("<add key=\"SubKey\" value=\"Software\\FlashV4Tests\" />"))
                Assert.Equal("True 2024-05-01 2024-05-01 1 True  True ", d.Run(() =>
                {
                    var reg = new RegistryHandler();
                    string r = reg.Write("LastRun", "2024-05-01") + " " + Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\FlashV4Tests").GetValue("LastRun") // the SubKey setting
                        + " " + reg.Read("LastRun") + " " + reg.ValueCount() + " " + reg.DeleteKey("LastRun") + " " + reg.Read("LastRun");
                    return r + " " + reg.DeleteSubKeyTree() + " " + reg.Read("LastRun");
                }));
        }

        // An SMTP server of Debian's python3-aiosmtpd on 127.0.0.1 prints what arrives. The smtp setting is a host
        // (new SmtpClient(host)); the port comes from the config's system.net mailSettings, as for any SmtpClient.
        [Fact]
        public void KMail_SendsThroughSmtp()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            // Binding to port 0 gets a free port from the system; the listener is stopped so the
            // SMTP server can take it.
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            using (var d = new Domain("<add key=\"smtp\" value=\"127.0.0.1\" /><add key=\"sfrom\" value=\"FlashV4\" /><add key=\"smail\" value=\"site@flash.test\" />"
                + "<add key=\"suser\" value=\"site\" /><add key=\"spass\" value=\"pw\" /><add key=\"stitle\" value=\"FlashV4\" />"
                + "<add key=\"ErrorSaveType\" value=\"TXT\" /><add key=\"ErrorLogFile\" value=\"{dir}\" /><add key=\"ErrorToConsole\" value=\"false\" />",
                "<system.net><mailSettings><smtp><network port=\"" + port + "\" /></smtp></mailSettings></system.net>"))
            {
                // With nothing listening, Send returns False and logs an SmtpException to the
                // day's text log.
                Assert.Equal("False", d.Run(() => KMail.Send("player@flash.test", "Nobody", "listens", false).ToString()));
                Assert.Contains("Error_Type: System.Net.Mail.SmtpException", File.ReadAllText(d.Dir + "ErrLog" + DateTime.Now.ToString("yyyyMMdd") + ".txt"));
                var psi = new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + port) { UseShellExecute = false, RedirectStandardOutput = true };
                var output = new StringBuilder();
                using (var smtp = Process.Start(psi))
                {
                    // Output events arrive on another thread, so the builder is locked here and in
                    // Text.
                    smtp.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                    smtp.BeginOutputReadLine();
                    // Polls up to 50 times at 100 ms, about five seconds, for the server to accept
                    // connections.
                    for (int i = 0; i < 50 && !Listening(port); i++) Thread.Sleep(100);
                    Assert.True(Listening(port), "aiosmtpd did not start on port " + port);
                    // Send uses the From, host and title settings; SendMailTo is given its server
                    // and sender directly and sends HTML.
                    Assert.Equal("True,True", d.Run(() => KMail.Send("player@flash.test", "Welcome", "hello player", false) + ","
                        + KMail.SendMailTo("127.0.0.1", "admin@flash.test", "u", "p", "friend@flash.test", "Invite", "<b>come</b>", true)));
                    // Waits, again up to about five seconds, for two "END MESSAGE" lines, one per
                    // mail, before stopping the server.
                    for (int i = 0; i < 50 && Regex.Matches(Text(output), "END MESSAGE").Count < 2; i++) Thread.Sleep(100);
                    smtp.Kill();
                }
                string got = Text(output);
                Func<string, string> b64 = t => Convert.ToBase64String(Encoding.UTF8.GetBytes(t));
                // Sender comes from sfrom and smail, and the Q-encoded subject carries the given
                // subject and the stitle setting.
                Assert.Contains("From: \"FlashV4\" <site@flash.test>\nTo: player@flash.test\nSubject: =?utf-8?Q?Welcome=E2=80=94FlashV4?=", got);
                Assert.Contains("Content-Type: text/plain; charset=utf-8", got);
                // Bodies are Base64 in the message, so the expected text is encoded the same way
                // before searching.
                Assert.Contains(b64("hello player"), got);
                Assert.Contains("From: admin@flash.test\nTo: friend@flash.test\nSubject: Invite", got);
                Assert.Contains("Content-Type: text/html; charset=utf-8", got);
                Assert.Contains(b64("<b>come</b>"), got);
            }
        }

        private static string Text(StringBuilder b)
        {
            lock (b) return b.ToString();
        }

        private static bool Listening(int port)
        {
            // Only a successful connection counts as listening; a refused one throws
            // SocketException.
            try { using (new TcpClient("127.0.0.1", port)) return true; } catch (SocketException) { return false; }
        }

        // libgdiplus draws the marks.
        [Fact]
        public void WaterMarks_DrawOnJpeg()
        {
            string dir = Path.Combine(Path.GetTempPath(), "flashv4-img-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir);
            try
            {
                // Builds a solid image of the given size, encodes it as JPEG in memory and rewinds
                // the stream so the reader starts at its beginning.
                Func<Color, int, int, MemoryStream> jpeg = (c, w, h) =>
                {
                    var ms = new MemoryStream();
                    using (var b = new Bitmap(w, h)) { using (var g = Graphics.FromImage(b)) g.Clear(c); b.Save(ms, ImageFormat.Jpeg); }
                    ms.Position = 0;
                    return ms;
                };
                // A 40×30 red PNG serves as the logo.
                using (var logo = new Bitmap(40, 30)) { using (var g = Graphics.FromImage(logo)) g.Clear(Color.Red); logo.Save(dir + "logo.png", ImageFormat.Png); }
                var pic = new WaterMarkPic();
                // Place (3,3) puts the logo at the bottom right and (1,1) the text at the top
                // left, as the pixel checks below show.
                pic.setPlace(3, 3);
                pic.addwaterMark(dir + "logo.png", jpeg(Color.White, 200, 150), dir + "pic.jpg", true);
                var txt = new WaterMarkTXT();
                txt.setPlace(1, 1);
                txt.setFont(new Font(FontFamily.GenericSansSerif, 20, FontStyle.Bold));
                txt.setColor(Color.Black);
                txt.setText("FlashV4");
                txt.addwaterMark(jpeg(Color.White, 200, 150), dir + "txt.jpg", true);
                using (var p = new Bitmap(dir + "pic.jpg"))
                using (var t = new Bitmap(dir + "txt.jpg"))
                {
                    Assert.Equal(new Size(200, 150), p.Size);
                    // JPEG is lossy, so colors are checked against thresholds instead of exact
                    // values: red above 200 and green below 60 for the logo.
                    Assert.True(p.GetPixel(180, 135).R > 200 && p.GetPixel(180, 135).G < 60, "logo at the bottom right");
                    Assert.True(p.GetPixel(150, 110).G > 200 && p.GetPixel(20, 20).G > 200, "rest untouched");
                    Assert.Equal(new Size(200, 150), t.Size);
                    int dark = 0;
                    // Counts dark pixels in the band the text should cover; over 100 means text
                    // was drawn.
                    for (int x = 25; x < 150; x++) for (int y = 25; y < 60; y++) if (t.GetPixel(x, y).G < 100) dark++;
                    Assert.True(dark > 100, "text drawn: " + dark);
                    Assert.True(t.GetPixel(100, 120).G > 200, "rest untouched");
                }
                // No file named like an output with a trailing "1" may be left behind.
                Assert.False(File.Exists(dir + "pic.jpg1") || File.Exists(dir + "txt.jpg1"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // A template of the test's own, read in an ASP.NET application (ApplicationHost) inside an HttpContext the test sets up.
        [Fact]
        public void LangTemplet_ReadsTemplate()
        {
            string root = Path.Combine(Path.GetTempPath(), "flashv4-lang-" + Guid.NewGuid().ToString("N")) + "/";
            // bin receives the test and Utility assemblies so the hosted ASP.NET application can
            // load LangPage and LangTemplet.
            Directory.CreateDirectory(root + "bin");
            Directory.CreateDirectory(root + "lang");
            try
            {
                foreach (string dll in new[] { "Tests.dll", "Utility.dll" })
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll), root + "bin/" + dll);
                // Templates are looked up in /lang/, with zh-cn as the default language.
                File.WriteAllText(root + "web.config", "<configuration><appSettings><add key=\"templet\" value=\"/lang/\" /><add key=\"lang\" value=\"zh-cn\" /></appSettings></configuration>");
                File.WriteAllText(root + "lang/Page.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><templet>"
                    + "<language lang=\"zh-cn\"><field><key name=\"title\" value=\"游戏\" /><key name=\"more\" value=\"更多\" /></field><html><tag name=\"head\"><![CDATA[<h1>游戏</h1>]]></tag></html></language>"
                    + "<language lang=\"en\"><field><key name=\"title\" value=\"Games\" /></field></language></templet>");
                // CreateApplicationHost makes LangPage inside a new ASP.NET application rooted at
                // root and returns a proxy to it, since LangPage derives from MarshalByRefObject.
                var page = (LangPage)ApplicationHost.CreateApplicationHost(typeof(LangPage), "/", root);
                // Expected for zh-cn: the title, the head block, two keys under field, and an
                // empty missing key. After switching the session to "en" come Games and an empty
                // head, because en has no html section.
                Assert.Equal("游戏|<h1>游戏</h1>|2||Games|", page.Run());
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        public class LangPage : MarshalByRefObject
        {
            public string Run()
            {
                // LangTemplet runs inside a request with a session; setting the session's lang
                // below changes which language is read.
                HttpContext.Current = new HttpContext(new SimpleWorkerRequest("Page.aspx", "", new StringWriter()));
                SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("s", new SessionStateItemCollection(),
                    new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
                var t = new LangTemplet("Page");
                string r = t.Key("title") + "|" + t.Html("head") + "|" + t.Nodes("field/key").Count + "|" + t.Key("none");
                HttpContext.Current.Session["lang"] = "en";
                // This form names the file and the root element explicitly.
                t = new LangTemplet("Page.xml", "templet");
                return r + "|" + t.Key("title") + "|" + t.Html("head");
            }
        }

        // What Login, S/Index, replaya and the DBDOF binders pass their input through.
        [Fact]
        public void ClearHtml_And_UbbDecode()
        {
            // ClearHtml drops tags but keeps the text inside script elements.
            Assert.Equal("admin alert(1)", STR.ClearHtml("<b>admin</b> <script>alert(1)</script>"));
            Assert.Equal("", STR.ClearHtml(null));
            string ubb = "[b]Top[/b] [i]new[/i]\r\n[url]http://a.test/[/url] [url=http://b.test/]B[/url]\n[img]/p.gif[/img] [color=red]hot[/color] [size=4]big[/size] [quote]q[/quote] [u]u[/u]";
            string html = "<b>Top</b> <i>new</i><br /><a href=\"http://a.test/\" target=\"_blank\">http://a.test/</a> <a href=\"http://b.test/\" target=\"_blank\">B</a><br />"
                + "<img src=\"/p.gif\" border=\"0\" /> <font color=\"red\">hot</font> <font size=\"4\">big</font> <blockquote>q</blockquote> <u>u</u>";
            Assert.Equal(html, Ubb.Decode(ubb));
            Assert.Equal(html, Ubb.Decode(ubb, "ubb"));
            Assert.Equal("<p>a</p>\n", Ubb.Decode("<p>a</p>\n", "html"));
            // Text mode encodes & and <, leaves UBB tags untouched and turns the trailing newline
            // into <br />.
            Assert.Equal("&lt;p&gt;a &amp; [b]b[/b]<br />", Ubb.Decode("<p>a & [b]b[/b]\n", "text"));
            Assert.Equal("", Ubb.Decode(null));
        }

        [Fact]
        public void SmallHelpers()
        {
            string[][] agents =
            {
                new[] { "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0)", "Windows XP", "IE 8" },
                new[] { "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/49.0.2623.112 Safari/537.36", "Windows 7/Server 2008 R2 64bit", "Google Chrome" },
                new[] { "Mozilla/5.0 (Macintosh; Intel Mac OS X 10_15_7) AppleWebKit/605.1.15 (KHTML, like Gecko) Version/16.1 Safari/605.1.15", "Mac", "Safari" },
                new[] { "Mozilla/5.0 (X11; Linux x86_64; rv:109.0) Gecko/20100101 Firefox/115.0", "Linux", "Firefox" },
                new[] { "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.0)", "Windows 2000", "IE 6" },
                new[] { "Opera/9.80 (J2ME/MIDP; Opera Mini/9.80)", "未知", "Opera" },
            };
            // An agent it cannot place gets "未知" as its OS, as the last row shows.
            foreach (var a in agents)
                Assert.Equal(a[1] + "|" + a[2], UserAgent.GetOS(a[0]) + "|" + UserAgent.GetIE(a[0]));
            // The number plus one, zero-padded: 112 gives "000113" in 6 digits, and "7" after
            // prefix "01-" gives "01-008" in 3.
            Assert.Equal("000113", CharHelper.ToString(112, 6));
            Assert.Equal("01-008", CharHelper.ToString("01-", "7", 3));
            // An apostrophe is replaced by a backtick.
            Assert.Equal("it`s", Symbol.Comma("it's"));
            Assert.Equal("<script>alert('done');</script>", JsShow.GetShow("done"));
            Assert.Equal("<script>alert('it\\u0027s done');</script>", JsShow.GetShow("it's done"));
            Assert.Equal("<script> location.href='/'; </script>", JsShow.GetRun("location.href='/';"));
            // The encoding writes no byte-order mark, so its preamble is empty.
            Assert.Empty(Encode.NoBom_UTF8.GetPreamble());
            foreach (string on in new[] { "true", "false" })
                using (var d = new Domain("<add key=\"MsgToConsole\" value=\"" + on + "\" />"))
                    Assert.Equal(on == "true" ? "w\n" + new string('=', 72) + "\nline\n" + new string('=', 72) + "\n" : "",
                        d.Run(() => ConsoleOut(() => { ShowToConsole.Write("w\n"); ShowToConsole.WriteLine("line"); })));
        }
    }
}
