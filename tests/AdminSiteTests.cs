/*
 * Drives the Bask admin pages over HTTP with one Fixture built once and shared by every test in
 * the class. Submit rebuilds a Web Forms postback from the fields a page shows, overrides some of
 * them, and posts it through the base class's PostBack. Each test then checks the returned HTML
 * and the state behind it: rows fetched with Sql and files under Root. Sql's first argument names
 * the database: "data" for categories and games, "db" for admins, site info and IP errors. The
 * site is shared, so tests use their own ids and remove what would affect others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace FlashV4.Tests
{
    /// <summary>The admin pages (Bask/) over HTTP, logged in as admin/admin.</summary>
    public class AdminSiteTests : IClassFixture<AdminSiteTests.Fixture>
    {
        /// <summary>One site copy: an empty captcha (codeLength 0,0), IpErrCount 3, one category, admin logged in.</summary>
        public class Fixture : Site
        {
            public readonly HttpClient Admin;

            /// <summary>
            /// codeLength "0,0" makes the expected captcha empty, which is why every Login passes
            /// "" as code; IpErrCount 3 is the limit the lockout test counts to.
            /// </summary>
            public Fixture() : base(new Dictionary<string, string> { { "codeLength", "0,0" }, { "IpErrCount", "3" } })
            {
                // Category 1 is where the games inserted with kid 1 belong, and the option the
                // game list test expects.
                Sql("data", "insert into category(id,name,odx) values(1,'动作',5)");
                Admin = NewClient();
                // Construction fails unless the admin login answers with the script that sends the
                // browser to Console.html.
                Assert.Contains("location.href='Console.html'", Login(Admin, "admin", "admin", ""));
            }

            public string Login(HttpClient c, string user, string pwd, string code)
            {
                string html = Get(c, "/Bask/login.aspx");
                // Fetches the captcha image on the same client before posting, as a browser
                // showing the login form would; the response is not read.
                c.GetAsync("/GetCode.aspx").Wait();
                return Submit(c, "/Bask/Login.aspx", html, "uname", user, "pwd", pwd, "code", code, "Button1", "登录");
            }

            /// <summary>Posts the page back as a browser would: its fields as shown, changed by kv (name, value, ...).</summary>
            public string Submit(HttpClient c, string path, string html, params string[] kv)
            {
                var f = new Dictionary<string, string>();
                // Takes only text and password inputs whose type is the first attribute; hidden
                // fields are not gathered here.
                foreach (Match m in Regex.Matches(html, "<input type=\"(?:text|password)\"[^>]*>"))
                    f[Attr(m.Value, "name")] = WebUtility.HtmlDecode(Attr(m.Value, "value"));
                // A single newline right after the opening tag is skipped, as HTML parsing skips
                // it, so the value matches what a browser would send.
                foreach (Match m in Regex.Matches(html, "<textarea[^>]*name=\"([^\"]+)\"[^>]*>\r?\n?(.*?)</textarea>", RegexOptions.Singleline))
                    f[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
                foreach (Match m in Regex.Matches(html, "<select name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
                {
                    Match o = Regex.Match(m.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                    // Needs selected="selected" written just before value. Otherwise it falls back
                    // to the first option, as a browser submits with no selection, or to "" when
                    // there are no options.
                    f[m.Groups[1].Value] = o.Success ? o.Groups[1].Value : Regex.Match(m.Groups[2].Value, "value=\"([^\"]*)\"").Groups[1].Value;
                }
                // Overrides come last and may add names the page lacks, such as __EVENTTARGET or a
                // button; kv must hold pairs or this indexes past its end.
                for (int i = 0; i < kv.Length; i += 2) f[kv[i]] = kv[i + 1];
                return PostBack(c, path, html, f);
            }

            public string AdminSubmit(string path, string html, params string[] kv) { return Submit(Admin, path, html, kv); }

            private static string Attr(string tag, string name)
            {
                // The leading \s stops "name" from matching inside "uname"; a missing attribute
                // gives "" because a failed match has an empty group.
                return Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"").Groups[1].Value;
            }
        }

        private readonly Fixture site;
        public AdminSiteTests(Fixture site) { this.site = site; }

        private string Get(string path) { return site.Get(site.Admin, path); }

        /// <summary>The value a page shows in its input or textarea called name.</summary>
        private static string Field(string html, string name)
        {
            Match m = Regex.Match(html, "<textarea[^>]*name=\"" + name + "\"[^>]*>\r?\n?(.*?)</textarea>", RegexOptions.Singleline);
            // The lookahead lets name appear anywhere in the tag before or after value; with no
            // match at all the result is "".
            if (!m.Success) m = Regex.Match(html, "<input(?=[^>]*\\sname=\"" + name + "\")[^>]*\\svalue=\"([^\"]*)\"");
            return WebUtility.HtmlDecode(m.Groups[1].Value);
        }

        /// <summary>The postback target of a list row's LinkButton (lbtnMod / lbtnDel) for the row with this id.</summary>
        private static string RowButton(string html, object id, string btn)
        {
            // Finds the row whose second cell is the id, then the first __doPostBack after it
            // whose target ends with btn; &#39; is the encoded quote around the target.
            Match m = Regex.Match(html, "<tr><td>\\d+</td><td>" + id + "</td>.*?__doPostBack\\(&#39;([^&]+" + btn + ")&#39;", RegexOptions.Singleline);
            Assert.True(m.Success, "no row " + id);
            return m.Groups[1].Value;
        }

        private string Click(string path, string html, object id, string btn)
        {
            // Setting __EVENTTARGET to the LinkButton's id is how its postback reports which
            // control was clicked.
            return site.AdminSubmit(path, html, "__EVENTTARGET", RowButton(html, id, btn));
        }

        [Fact]
        public void Login_GoodLoginReachesConsole()
        {
            var c = site.NewClient();
            Assert.Contains("location.href='Console.html'", site.Login(c, "admin", "admin", ""));
            HttpResponseMessage r = c.GetAsync("/Bask/Default.aspx").Result;
            // Reading the Location header needs a client that does not follow redirects;
            // Default.aspx sends a logged-in admin to the console.
            Assert.EndsWith("/Bask/Console.html", r.Headers.Location.OriginalString);
            string console = site.Get(c, "/Bask/Console.html");
            foreach (string p in new[] { "Base_WebInfo", "WebInfo", "WebLinks", "AdvIndex", "AdvClass", "AdvFlash", "advplay", "Category", "news", "FlistADM", "UAdmin", "Updates", "../AutoC" })
                Assert.Contains("href=\"" + p + ".aspx", console);
            // Only links starting with a word character and ending in .aspx are fetched, so
            // "../AutoC.aspx" is checked above for presence but not requested here.
            foreach (Match m in Regex.Matches(console, "href=\"(\\w+\\.aspx[^\"]*)\""))
            {
                r = c.GetAsync("/Bask/" + m.Groups[1].Value).Result;
                Assert.Equal(HttpStatusCode.OK, r.StatusCode);
                // "错误" is the word for error; no linked page may contain it.
                Assert.DoesNotContain("错误", r.Content.ReadAsStringAsync().Result);
            }
            // Login stores the caller's IP, and the test client reaches the site through loopback.
            Assert.Equal("127.0.0.1", site.Sql("db", "select lastip from admin where username='admin'"));
        }

        [Fact]
        public void Login_Refusals_AndIpLock()
        {
            var c = site.NewClient();
            // Empty username, empty password and a wrong captcha ("x1" against the expected "")
            // are refused before counting. The next three wrong passwords still get the plain
            // message, and only the attempt after them meets the lock.
            Assert.Contains("请输入用户名！", site.Login(c, "", "admin", ""));
            Assert.Contains("请输入密码！", site.Login(c, "admin", "", ""));
            Assert.Contains("验证码错误！", site.Login(c, "admin", "admin", "x1"));
            try
            {
                for (int i = 0; i < 3; i++)
                    Assert.Contains("账户或者密码错误！", site.Login(c, "admin", "wrong", ""));
                // IpErrCount (3) failures today: even the right password is refused.
                Assert.Contains("此IP已锁定，请等待一天！", site.Login(c, "admin", "admin", ""));
                // A refused login creates no session, so an admin page still redirects.
                Assert.Equal(HttpStatusCode.Redirect, c.GetAsync("/Bask/Updates.aspx").Result.StatusCode);
            }
            finally { site.Sql("db", "delete from Sys_Ip_Error"); }
        }

        [Fact]
        public void AdminPages_RedirectToLoginWhenNotLoggedIn()
        {
            var c = site.NewClient();
            // Every admin page, Default included, must send a client with no session to the login
            // page.
            foreach (string p in new[] { "Default", "Base_WebInfo", "WebInfo", "WebLinks", "AdvIndex", "AdvClass", "AdvFlash", "advplay", "Category", "news", "FlistADM", "UAdmin", "Updates" })
            {
                HttpResponseMessage r = c.GetAsync("/Bask/" + p + ".aspx").Result;
                Assert.Equal(HttpStatusCode.Redirect, r.StatusCode);
                Assert.EndsWith("/Bask/login.aspx", r.Headers.Location.OriginalString);
            }
            Assert.Contains("name=\"uname\"", site.Get(c, "/Bask/login.aspx"));
        }

        [Fact]
        public void FileEditors_SaveAndShowAgain()
        {
            // Game 3001 in category 1 gives the flash and play pages a game to render with their
            // ad fragments.
            site.Sql("data", "insert into flist(id,kid,name,url,dtime) values(3001,1,'片段游戏','/f.swf','2024-01-01 00:00:00')");
            // editor, public page that includes its fragments, then (field, fragment) pairs
            var editors = new[]
            {
                new[] { "WebInfo", "/class1?1_0_1.html", "head", "inc/head.html", "top", "inc/top.html" },
                new[] { "WebLinks", "/s?s=x", "link", "inc/links.html" },
                new[] { "AdvIndex", "/Index.aspx", "adv1", "adv/idx1.html", "adv2", "adv/idx2.html", "adv3", "adv/idx3.html" },
                new[] { "AdvClass", "/class?1_0_1.html", "adv1", "adv/cls1.html", "adv2", "adv/cls2.html", "adv3", "adv/cls3.html" },
                new[] { "AdvFlash", "/flash?3001.html", "adv1", "adv/adv_flash.html" },
                new[] { "advplay", "/play?3001.html", "adv1", "adv/adv_play.html" },
            };
            // Each editor is checked in four steps. The public page must already contain every
            // fragment file. The editor's first field must show its file. A save sets each field
            // to a marked text. That text must then appear in the file, the editor and the public
            // page. For AdvIndex the fields at positions 2, 4 and 6 get "<b>AdvIndex 广告 2</b>", "…
            // 4" and "… 6".
            foreach (string[] e in editors)
            {
                string path = "/Bask/" + e[0] + ".aspx";
                string page = Get(e[1]);
                for (int i = 2; i < e.Length; i += 2) Assert.Contains(File.ReadAllText(Path.Combine(site.Root, e[i + 1])), page);
                string html = Get(path);
                // Before saving, only the first field is compared with its file.
                Assert.Equal(File.ReadAllText(Path.Combine(site.Root, e[3])), Field(html, e[2]));
                var kv = new List<string> { "Button1", "保存" };
                for (int i = 2; i < e.Length; i += 2) { kv.Add(e[i]); kv.Add("<b>" + e[0] + " 广告 " + i + "</b>"); }
                Assert.Contains("修改完成.", site.AdminSubmit(path, html, kv.ToArray()));
                html = Get(path);
                page = Get(e[1]);
                for (int i = 2; i < e.Length; i += 2)
                {
                    string saved = "<b>" + e[0] + " 广告 " + i + "</b>";
                    Assert.Equal(saved, File.ReadAllText(Path.Combine(site.Root, e[i + 1])));
                    Assert.Equal(saved, Field(html, e[i]));
                    // The public page shows the new text on the next request, so it reads the
                    // fragment files rather than an earlier copy.
                    Assert.Contains(saved, page);
                }
            }
        }

        [Fact]
        public void AdvEditors_MissingFirstFileKeepsTheOthers()
        {
            foreach (string e in new[] { "AdvIndex idx", "AdvClass cls" })
            {
                string path = "/Bask/" + e.Split(' ')[0] + ".aspx", f = Path.Combine(site.Root, "adv", e.Split(' ')[1]);
                string two = File.ReadAllText(f + "2.html"), three = File.ReadAllText(f + "3.html");
                // With the first file gone, the editor must still load and show the others.
                File.Delete(f + "1.html");
                string html = Get(path);
                Assert.Equal(three, Field(html, "adv3"));
                // Only adv1 is changed. Submit resends the adv2 and adv3 values the page showed,
                // so files 2 and 3 must come out unchanged, and file 1 is written again.
                Assert.Contains("修改完成.", site.AdminSubmit(path, html, "adv1", "<b>新</b>", "Button1", "保存"));
                Assert.Equal("<b>新</b>|" + two + "|" + three, File.ReadAllText(f + "1.html") + "|" + File.ReadAllText(f + "2.html") + "|" + File.ReadAllText(f + "3.html"));
            }
        }

        [Fact]
        public void BaseWebInfo_SavesSiteInfoAndRebuildsFoot()
        {
            string html = Get("/Bask/Base_WebInfo.aspx");
            Assert.Equal("FlashV4", Field(html, "title"));
            Assert.Contains("修改完成.", site.AdminSubmit("/Bask/Base_WebInfo.aspx", html, "title", "游戏站", "countjs", "<script src=\"/c.js\"></script>", "Button1", "保存"));
            Assert.Equal("游戏站", site.Sql("db", "select title from site_info where id=1"));
            Assert.Equal("", site.Sql("db", "select key from site_info where id=1"));
            // foot.html must be the foot.inc template with $countjs replaced by the posted script.
            Assert.Equal(File.ReadAllText(Path.Combine(site.Root, "inc/foot.inc")).Replace("$countjs", "<script src=\"/c.js\"></script>"),
                File.ReadAllText(Path.Combine(site.Root, "inc/foot.html")));
            html = Get("/Bask/Base_WebInfo.aspx");
            Assert.Equal("游戏站", Field(html, "title"));
            Assert.Equal("<script src=\"/c.js\"></script>", Field(html, "countjs"));
        }

        [Fact]
        public void Category_AddLoadSaveDelete()
        {
            const string P = "/Bask/Category.aspx";
            // Adds on the form of a fresh GET; the response is the refreshed list.
            string html = site.AdminSubmit(P, Get(P), "name", "益智", "odx", "3", "keys", "k", "Button1", "添加");
            long id = (long)site.Sql("data", "select id from category where name='益智'");
            // The new id is the largest other id plus one: with only category 1 present it would
            // be 2.
            Assert.Equal((long)site.Sql("data", "select max(id) from category where name<>'益智'") + 1, id);
            Assert.Matches("<td>" + id + "</td><td>益智</td><td>3</td>", html);
            html = Click(P, html, id, "lbtnMod");
            Assert.Equal(id.ToString(), Field(html, "id"));
            Assert.Equal("益智", Field(html, "name"));
            // An empty odx is stored as 0.
            html = site.AdminSubmit(P, html, "name", "解谜", "odx", "", "Button2", "保存");
            // The extra argument to Sql is bound to @p0.
            Assert.Equal("解谜|0", site.Sql("data", "select name||'|'||odx from category where id=@p0", id));
            Assert.Contains("<td>解谜</td>", html);
            html = Click(P, html, id, "lbtnDel");
            Assert.Equal(0L, site.Sql("data", "select count(*) from category where id=@p0", id));
            Assert.DoesNotContain("<td>解谜</td>", html);
        }

        [Fact]
        public void GameList_SearchPageSaveAddDelete()
        {
            const string P = "/Bask/news.aspx";
            // The recursive query inserts 35 games, ids 2001 to 2035, named pg01 to pg35 with
            // printf's zero padding.
            site.Sql("data", "with recursive n(i) as (select 1 union all select i+1 from n where i<35) insert into flist(id,kid,name,url) select 2000+i, 1, printf('pg%02d', i), 'u' from n");
            string html = Get(P);
            Assert.Contains("<option value=\"1\">动作</option>", html);
            html = site.AdminSubmit(P, html, "name", "pg", "Button1", "搜索");
            // All 35 match "pg" and a page holds 30. Each row has one lbtnMod target, so page 1
            // counts 30 rows, shows "1/2" and a link to page 2. pg35 on page 1 and pg01 on page 2
            // show the highest ids come first.
            Assert.Equal(30, Regex.Matches(html, "lbtnMod&#39;").Count);
            Assert.Contains(">pg35</a>", html);
            Assert.Contains("1/2", html);
            Assert.Contains("OnSub(2)", html);
            // Paging posts the page number in linkHtml; the search text is still in the form, so
            // page 2 stays filtered.
            html = site.AdminSubmit(P, html, "linkHtml", "2");
            Assert.Equal(5, Regex.Matches(html, "lbtnMod&#39;").Count);
            Assert.Contains("2/2", html);
            Assert.Contains(">pg01</a>", html);

            html = Click(P, html, 2003, "lbtnMod");
            Assert.Equal("pg03", Field(html, "name"));
            Assert.Contains("<option selected=\"selected\" value=\"1\">", html);
            // kid stays 1 because Submit resends the selected category option.
            html = site.AdminSubmit(P, html, "name", "pg03x", "url", "u3", "Button2", "保存");
            Assert.Equal("pg03x|u3|1", site.Sql("data", "select name||'|'||url||'|'||kid from flist where id=2003"));
            Assert.Contains(">pg03x</a>", html);

            html = site.AdminSubmit(P, html, "name", "新游戏", "Button3", "添加");
            long id = (long)site.Sql("data", "select id from flist where name='新游戏'");
            // As with categories, the new id is the largest other id plus one.
            Assert.Equal((long)site.Sql("data", "select max(id) from flist where id<>@p0", id) + 1, id);
            Assert.Contains(">新游戏</a>", html);
            html = Click(P, html, id, "lbtnDel");
            Assert.Equal(0L, site.Sql("data", "select count(*) from flist where id=@p0", id));
            Assert.DoesNotContain(">新游戏</a>", html);
        }

        [Fact]
        public void FlistADM_AddsAndEdits()
        {
            string html = Get("/Bask/FlistADM.aspx?d=a");
            // d=a opens the form in add mode; kid, url, url1 and ubb are all stored.
            Assert.Contains("操作完成.", site.AdminSubmit("/Bask/FlistADM.aspx?d=a", html, "kid", "1", "name", "编辑游戏", "url", "/f.swf", "url1", "/f.jpg", "ubb", "好玩", "Button1", "提交"));
            long id = (long)site.Sql("data", "select id from flist where name='编辑游戏'");
            // In SQLite "dtime is not null" renders as 1, so the trailing 1 means the insert set a
            // time.
            Assert.Equal("1|/f.swf|/f.jpg|好玩|1", site.Sql("data", "select kid||'|'||url||'|'||url1||'|'||ubb||'|'||(dtime is not null) from flist where id=@p0", id));
            string path = "/Bask/FlistADM.aspx?id=" + id;
            html = Get(path);
            Assert.Equal("编辑游戏", Field(html, "name"));
            Assert.Equal("/f.jpg", Field(html, "url1"));
            // An old time is written so the edit below can be seen to set dtime again.
            site.Sql("data", "update flist set dtime='2000-01-01 00:00:00' where id=@p0", id);
            Assert.Contains("操作完成.", site.AdminSubmit(path, html, "name", "改名游戏", "Button1", "提交"));
            Assert.Equal("改名游戏|/f.swf", site.Sql("data", "select name||'|'||url from flist where id=@p0", id));
            Assert.NotEqual("2000-01-01 00:00:00", site.Sql("data", "select dtime from flist where id=@p0", id));
            Assert.Equal("改名游戏", Field(Get(path), "name"));
        }

        [Fact]
        public void UAdmin_AddsHashedAndKeepsLastAdmin()
        {
            const string P = "/Bask/UAdmin.aspx";
            string html = site.AdminSubmit(P, Get(P), "username", "boss", "password", "pw9", "Button1", "添加");
            long id = (long)site.Sql("db", "select id from admin where username='boss'");
            // The stored password is 40 characters, the length of a hex SHA-1 digest, not the
            // plain "pw9".
            Assert.Equal(40, ((string)site.Sql("db", "select password from admin where id=@p0", id)).Length);
            // quote() gives "0" for the integer zero and NULL for a null, so this also checks
            // lgtimes starts at 0 rather than null.
            Assert.Equal("0", site.Sql("db", "select quote(lgtimes) from admin where id=@p0", id));
            Assert.Contains("location.href='Console.html'", site.Login(site.NewClient(), "boss", "pw9", ""));
            html = Click(P, html, id, "lbtnDel");
            Assert.Equal(0L, site.Sql("db", "select count(*) from admin where id=@p0", id));
            // With "boss" gone only admin 1 remains, so deleting it must be refused and the count
            // stays 1.
            html = Click(P, html, 1, "lbtnDel");
            Assert.Contains("最后一个管理员了，不允许删除！", html);
            Assert.Equal(1L, site.Sql("db", "select count(*) from admin"));
        }

        [Fact]
        public void Updates_ShowsGameCount()
        {
            // The count after "游戏总数：" must equal the flist rows at that moment.
            Assert.Contains("游戏总数：" + site.Sql("data", "select count(*) from flist"), Get("/Bask/Updates.aspx"));
        }
    }
}
