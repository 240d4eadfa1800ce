using Xunit;

namespace FlashV4.Tests
{
    public class SiteSmokeTest
    {
        [Fact]
        public void HomeTitle()
        {
            using (var site = new Site())
            {
                var c = site.NewClient();
                Assert.Contains("FlashV4", site.Get(c, "/Index.aspx"));
                site.Sql("db", "update site_info set title=@p0", "Games");
            }
        }
    }
}
