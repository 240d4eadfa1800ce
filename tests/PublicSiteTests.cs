/*
 * Tests of the public site over HTTP, sharing one seeded site copy. xUnit builds the Fixture once
 * for the class through IClassFixture. The Fixture seeds the "db" and "data" databases with SQLite
 * SQL, and each test fetches pages through it and checks the HTML with substring, regex and count
 * assertions. Some tests add comments or temporarily rename a table, restoring it in a finally
 * block so later tests still find the seeded schema.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace FlashV4.Tests
{
    /// <summary>The public pages and the licence rules over HTTP, with the shipped empty site key.</summary>
    public class PublicSiteTests : IClassFixture<PublicSiteTests.Fixture>
    {
        /// <summary>
        /// One site copy titled "Games": categories 1 动作 (games 10001-10125) and 2 益智 (10126-10250), named
        /// game{id}, fchar a..z by id, dtime rising with id but newest for 10001; category 3 with 1010 rows
        /// (1-1009 and 15001), older.
        /// </summary>
        public class Fixture : Site
        {
            /// <summary>
            /// Seeds with SQLite syntax: recursive CTEs generate the rows, || concatenates, and
            /// datetime() adds minutes.
            /// </summary>
            public Fixture()
            {
                Sql("db", "update site_info set title='Games'");
                Sql("data", "insert into category(id,name,keys,des) values(1,'动作','kw1','des1'),(2,'益智','kw2','des2'),(3,'大全','kw3','des3')");
                // Ids 10001-10250 give 250 games, and i<=10125 splits them 125 and 125 between
                // categories 1 and 2. dtime is 2024-01-01 plus (i-10000) minutes, so 10001 is
                // 00:01 and 10250 is 04:10. fchar takes position i%23+1 of the 23-letter string,
                // so letters repeat every 23 ids.
                Sql("data", "with recursive n(i) as (select 10001 union all select i+1 from n where i<10250) insert into flist(id,kid,name,url,url1,ubb,keys,fchar,dtime)"
                    + " select i, case when i<=10125 then 1 else 2 end, 'game'||i, '/f/'||i||'.swf', '/p/'||i||'.jpg', 'about'||i, 'k'||i,"
                    + " substr('abcdefghijklmnpqrstwxyz', i%23+1, 1), datetime('2024-01-01', '+'||(i-10000)||' minutes') from n");
                // Moving 10001 to 2030 makes it the newest row despite the lowest id, which the
                // home and search tests rely on.
                Sql("data", "update flist set dtime='2030-01-01 00:00:00' where id=10001");
                // Category 3 gets ids 1-1009 dated 2000, older than every other row, with no url
                // or picture.
                Sql("data", "with recursive n(i) as (select 1 union all select i+1 from n where i<1009) insert into flist(id,kid,name,fchar,dtime) select i,3,'big'||i,'a','2000-01-01' from n");
                // Brings category 3 to 1010 rows and adds one id above 15000 for the licence
                // tests.
                Sql("data", "insert into flist(id,kid,name,url,fchar,dtime) values(15001,3,'big15001','/f/15001.swf','a','2000-01-01')");
            }

            /// <summary>
            /// Each call uses a new client from NewClient.
            /// </summary>
            public string Get(string path) { return Get(NewClient(), path); }

            public void Comments(int pid, int n)
            {
                Sql("data", "with recursive n(i) as (select 1 union all select i+1 from n where i<@p1) insert into replays(pid,des,ip1,dtime) select @p0,'c'||i,'1.2.3.*',datetime('now') from n", pid, n);
            }
        }

        private readonly Fixture site;
        public PublicSiteTests(Fixture site) { this.site = site; }

        /// <summary>
        /// Regex.Escape makes s literal, so this counts non-overlapping plain occurrences.
        /// </summary>
        private static int Count(string html, string s) { return Regex.Matches(html, Regex.Escape(s)).Count; }

        /// <summary>
        /// Lazily captures from the heading to the first closing div, across newlines; with no
        /// match the group value is an empty string.
        /// </summary>
        private static string Box(string html, string h2) { return Regex.Match(html, "<h2>" + h2 + "</h2>(.*?)</div>", RegexOptions.Singleline).Groups[1].Value; }

        [Fact]
        public void HomeFillsTitleAndAllPanels()
        {
            string html = site.Get("/Index.aspx");
            Assert.Matches("<title>\\s*Games\\s*</title>", html);
            Assert.Contains("<h1>Games</h1>", html);
            Assert.Contains("<!-- 广告位 idx1 -->", html);
            // 30 panels: 3x10, 9x5 newest + 9x45, 6+14, 9+45+6, 10, 8+6+6.
            Assert.Equal(590, Count(html, "<a href=\"/flash?"));
            // 10001 leads the newest panel because of its 2030 dtime, followed by the highest id,
            // 10250.
            Assert.Contains("<h2>最新游戏</h2>\n<a href=\"/flash?10001.html\"><img src=\"/p/10001.jpg\" alt=\"game10001\" />game10001</a><a href=\"/flash?10250.html\">", html);
        }

        [Fact]
        public void AutoCWritesStaticHomeOnceADay()
        {
            // The first call of the day generates the pages and returns 生成完成.
            Assert.Equal("生成完成", site.Get("/AutoC.aspx"));
            string home = site.Get("/");
            Assert.Matches("<title>Games</title>", home);
            Assert.Contains("<!-- 广告位 idx1 -->", home);
            Assert.Contains("<div class=\"top\">", home);
            // The static home must have its include and server tags rendered out.
            Assert.DoesNotContain("include", home);
            Assert.DoesNotContain("<asp:", home);
            // Links inside dd elements come from the embedded include, so they are subtracted to
            // count only the home panels.
            Assert.Equal(590, Count(home, "<a href=\"/flash?") - Count(home, "<dd><a href=\"/flash?"));
            string inc = site.Get("/inc/index_ircmd.html");
            Assert.Contains(inc, home);
            // Category 1's block has six game links, and the \2 backreference requires each link's
            // name to match its id.
            Assert.Matches("<dt><a href=\"/class\\?1_0_1.html\">动作</a></dt>\\s*(<dd><a href=\"/flash\\?(\\d+).html\">game\\2</a></dd>){6}", inc);
            Assert.Matches("<dt>B</dt>\\s*<dd><a href=\"/flash\\?1\\d{4}.html\">game1\\d{4}</a></dd>", inc);
            Assert.Equal(6 * 3, Count(inc, "<dt><a href=\"/class?"));
            // A second call on the same day produces nothing.
            Assert.Equal("", site.Get("/AutoC.aspx"));
            // A catalogue under 200 rows (category 1 alone, 125): the random panels start at row 100.
            site.Sql("data", "alter table flist rename to flist_all; create table flist as select * from flist_all where kid=1");
            try
            {
                // Clearing lastgen lets AutoC generate again the same day.
                site.Sql("db", "update site_info set lastgen=0");
                Assert.Equal("生成完成", site.Get("/AutoC.aspx"));
                home = site.Get("/");
                Assert.Equal(390, Count(home, "<a href=\"/flash?") - Count(home, "<dd><a href=\"/flash?"));
            }
            finally
            {
                // Restores the full catalogue even when an assertion above fails.
                site.Sql("data", "drop table flist; alter table flist_all rename to flist");
            }
        }

        [Fact]
        public async Task CaptchaIsJpeg()
        {
            HttpResponseMessage r = await site.NewClient().GetAsync("/GetCode.aspx");
            Assert.Equal("image/jpeg", r.Content.Headers.ContentType.MediaType.ToLower());
            byte[] b = await r.Content.ReadAsByteArrayAsync();
            // FF D8 is the JPEG start-of-image marker.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, b.Take(2).ToArray());
        }

        [Fact]
        public void ClassListPagesAndSorts()
        {
            // The path reads category_sort_page: category 1, sort 1, page 8.
            string html = site.Get("/class?1_1_8.html");
            Assert.Matches("<title>\\s*动作 按下载排序 第8页 - Games\\s*</title>", html);
            Assert.Contains("<meta name=\"Keywords\" content=\"kw1\"/><meta name=\"Description\" content=\"des1\"/>", html);
            // 15 per page: 125 rows give 9 pages, since 8 × 15 = 120 leaves 5 rows for page 9.
            Assert.Equal(15, Count(html, "<li>"));
            Assert.Contains("<a href=\"/class?1_1_1.html\" >首页</a>  <a href=\"/class?1_1_7.html\">上一页</a>", html);
            Assert.Contains("<strong>8</strong> <a href=\"/class?1_1_9.html\" title=\"第9页\">9</a> 第8页/共9页", html);
            Assert.Contains("<!-- 广告位 cls3 -->", html);
            Assert.Contains("<li><a href=\"/flash?10001.html\">", site.Get("/class?1_1_1.html"));
            Assert.Contains("<li><a href=\"/flash?10125.html\">", site.Get("/class?1_0_1.html"));
            Assert.Equal(5, Count(site.Get("/class?1_0_9.html"), "<li>"));
            // A quote smuggled into the path appears HTML-encoded as &quot; in the pager links.
            Assert.Contains("<a href=\"/class?1_0&quot;_1.html\" title=\"第1页\">1</a>", site.Get("/class?1_0%22_2.html"));
        }

        [Fact]
        public void Class1ListPages40()
        {
            // Category 2, sort 0, page 2, at 40 rows per page: 125 rows give 4 pages.
            string html = site.Get("/class1?2_0_2.html");
            Assert.Matches("<title>\\s*益智 按更新排序 第2页 - Games\\s*</title>", html);
            Assert.Equal(40, Count(html, "<li>"));
            // Ids 10250 down to 10211 fill page 1, so page 2 starts at 10210.
            Assert.Contains("<li><a href=\"/flash?10210.html\">game10210</a>", html);
            Assert.Contains("<a href=\"/class1?2_0_1.html\" title=\"第1页\">1</a> <strong>2</strong>", html);
            Assert.Contains("第2页/共4页", html);
            Assert.Contains("<meta name=\"date\"", html);
            Assert.Contains("<a href=\"/class1?2_0&quot;_1.html\" title=\"第1页\">1</a>", site.Get("/class1?2_0%22_2.html"));
        }

        [Fact]
        public void LicenceStopsListsAt1000Rows()
        {
            // Category 3 has 1010 rows, but the pager counts only 1000: ceil(1000/15) = 67, where
            // 1010 rows would give 68.
            Assert.Contains("<a  href=\"/class?3_0_67.html\">尾页</a> 第1页/共67页", site.Get("/class?3_0_1.html"));
            // At 40 per page, 1000 rows make exactly 25 pages; 1010 would make 26.
            Assert.Contains("<a  href=\"/class1?3_0_25.html\">尾页</a> 第1页/共25页", site.Get("/class1?3_0_1.html"));
        }

        [Fact]
        public void LicenceRefusesGamesAbove15000()
        {
            // Both the detail page and the play page refuse ids above 15000.
            foreach (string path in new[] { "/flash?15001.html", "/play?15001.html" })
            {
                string html = site.Get(path);
                Assert.Contains("您是未注册版本（未注册版本不能显示大于15000的数据）", html);
                Assert.DoesNotContain("big15001", html);
            }
            // An id below the limit in the same category still shows.
            Assert.Contains("<h1>big1009</h1>", site.Get("/flash?1009.html"));
        }

        [Fact]
        public void GamePageShowsGameAndItsCategory()
        {
            string html = site.Get("/flash?10002.html");
            Assert.Matches("<title>\\s*game10002 - 动作 - Games\\s*</title>", html);
            Assert.Contains("<a href=\"/class?1_0_1.html\">动作</a>", html);
            Assert.Contains("<div class=\"des\">about10002</div>\n<a href=\"/play?10002.html\">开始游戏</a> <a href=\"/replay?10002_1.html\">查看评论</a>", html);
            Assert.Contains("<!-- 广告位 adv_flash -->", html);
            Assert.Contains("<form action=\"/replaya.aspx\" method=\"post\">\n<input type=\"hidden\" name=\"id\" value=\"10002\" />", html);
            MatchCollection rel = Regex.Matches(Box(html, "同类游戏"), "/flash\\?(\\d+).html\"><img");
            Assert.Equal(14, rel.Count);
            // Every related game comes from category 1's id range.
            Assert.All(rel.Cast<Match>(), m => Assert.InRange(int.Parse(m.Groups[1].Value), 10001, 10125));
        }

        [Fact]
        public void PlayPageShowsGameAndTenNewestComments()
        {
            site.Comments(10003, 12);
            string html = site.Get("/play?10003.html");
            Assert.Matches("<title>\\s*game10003 - 动作 - Games\\s*</title>", html);
            Assert.Contains("<embed src=\"/f/10003.swf\"", html);
            Assert.Contains("<!-- 广告位 adv_play -->", html);
            // 12 comments exist, but only 10 are shown.
            Assert.Equal(10, Count(html, "<div class=\"re\">"));
            Assert.Contains("<div class=\"re\">c12 <span>1.2.3.*", html);
            // The leading > keeps c12 from matching; c12 down to c3 fill the ten slots, so c2 is
            // absent.
            Assert.DoesNotContain(">c2 <", html);
        }

        [Fact]
        public void CommentsPage15APage()
        {
            site.Comments(10004, 20);
            // 20 comments at 15 per page leave 5 on page 2, running c16 to c20.
            string html = site.Get("/replay?10004_2.html");
            Assert.Matches("<title>\\s*game10004 评论 第2页 - 动作 - Games\\s*</title>", html);
            Assert.Equal(5, Count(html, "<div class=\"re\">"));
            Assert.Contains("<div class=\"re\">c16 <span>", html);
            Assert.Contains("<div class=\"pager\"> <a href=\"/replay?10004_1.html\" title=\"第1页\">1</a> <strong>2</strong></div>", html);
            Assert.Equal(14, Regex.Matches(Box(html, "同类游戏"), "<img").Count);
            Assert.Contains("<input type=\"hidden\" name=\"id\" value=\"10004\" />", html);
        }

        [Fact]
        public void CommentsPageErrorIsLoggedAndShownOnMessagePage()
        {
            // With replays renamed away, the comments page query fails.
            site.Sql("data", "alter table replays rename to replays_x");
            try
            {
                HttpResponseMessage r = site.NewClient().GetAsync("/replay?10004_1.html").Result;
                // The 302 and its Location are checked before the message page is fetched
                // separately below.
                Assert.Equal(System.Net.HttpStatusCode.Found, r.StatusCode);
                Assert.StartsWith("/msg.html?key=", r.Headers.Location.OriginalString);
                // Single requires exactly one ErrLog file under App_Data.
                Assert.Contains("no such table: Replays", System.IO.File.ReadAllText(System.IO.Directory.GetFiles(site.Root + "/App_Data", "ErrLog*.txt").Single()));
                Assert.Equal(System.Net.HttpStatusCode.OK, site.NewClient().GetAsync(r.Headers.Location.OriginalString).Result.StatusCode);
            }
            finally
            {
                site.Sql("data", "alter table replays_x rename to replays");
            }
        }

        [Fact]
        public void PostCommentAndReplyQuotingIt()
        {
            HttpClient c = site.NewClient();
            // reid 0 posts a new comment, and the code field is sent empty.
            var form = new Dictionary<string, string> { { "id", "10005" }, { "des", "好玩" }, { "reid", "0" }, { "code", "" } };
            Assert.Equal("评论成功！", site.Post(c, "/replaya.aspx", form));
            // Game 10005 has only the comment just posted, so the scalar is its id; the reply
            // below quotes it.
            form["reid"] = site.Sql("data", "select id from replays where pid=10005").ToString();
            form["des"] = "同意";
            Assert.Equal("评论成功！", site.Post(c, "/replaya.aspx", form));
            string html = site.Get("/replay?10005_1.html");
            Assert.Contains("<div class=\"re\">好玩 <span>127.0.0.*", html);
            // The quoted comment appears in a fieldset before the reply text.
            Assert.Matches("<div class=\"re\"><fieldset><legend> 网友  发表于 [-0-9: ]+</legend>好玩</fieldset>同意 <span>", html);
        }

        [Fact]
        public void SearchByNamePages20()
        {
            // game101 matches game10100-game10199, 100 names; at 20 per page that is 5 pages.
            string html = site.Get("/s?s=game101&o=0&p=2");
            Assert.Matches("<title>\\s*game101 第2页 - Games\\s*</title>", html);
            Assert.Contains("<h1>搜索：game101</h1>", html);
            Assert.Equal(20, Count(html, "<li>"));
            // Page 1 holds 10199 down to 10180, so page 2 starts at 10179.
            Assert.Contains("<ul class=\"list\">\n<li><a href=\"/flash?10179.html\">game10179</a>", html);
            Assert.Contains("<a href=\"/s?s=game101&o=0&p=3\" title=\"第3页\">3</a>", html);
            Assert.Contains("第2页/共5页", html);
            // With o=1, the result contains 10001, the row with the 2030 dtime.
            Assert.Contains("<li><a href=\"/flash?10001.html\">", site.Get("/s?s=game1&o=1"));
        }
    }
}
