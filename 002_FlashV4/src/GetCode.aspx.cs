/*
 * Captcha image handler. On the first request it reads a "min,max" length range and a code type
 * from appSettings, builds a random code, stores it lowercased in Session["code"] and writes it
 * out as a JPEG. Code length and characters come from NextSecure over a cryptographic generator,
 * with the character pool chosen by GetRand. CreateImg draws each character in a random font,
 * size, colour and height over noise pixels, then passes the bitmap through TwistImage for a sine
 * warp before sending the bytes.
 */
#region
using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
#endregion

namespace FlashV4
{
    public partial class GetCode : System.Web.UI.Page
    {
        private string NUM = "0123456789";
        private string STR = "ABCDEFGHIJKLMNOPQRSTUWXYZabcdefghijklmnopqrstuwxyz";
        /// <summary>
        /// Pool of Chinese characters, used alone for codeType "chs" and as part of the combined
        /// default pool.
        /// </summary>
        private string STR1 = "的一是在不了有和人这中大为上个国我以要他时来用们生到作地于出就分对成会可主发年动同工也能下过子说产种面而方后多定行学法所民得经十三之进着等部度家电力里如水化高自二理起小物现实加量都两体制机当使点从业本去把性好应开它合还因由其些然前外天政四日那社义事平形相全表间样与关各重新线内数正心反你明看原又么利比或但质气第向道命此变条只没结解问意建月公无系军很情者最立代想已通并提直题党程展五果料象员革位入常文总次品式活设及管特件长求老头基资边流路级少图山统接知较将组见计别她手角期根论运农指几九区强放决西被干做必战先回则任取据处队南给色光门即保治北造百规热领七海口东导器压志世金增争济阶油思术极交受联什认六共权收证改清己美再采转更单风切打白教速花带安场身车例真务具万每目至达走积示议声报斗完类八离华名确才科张信马节话米整空元况今集温传土许步群广石记需段研界拉林律叫且究观越织装影算低持音众书布复容儿须际商非验连断深难近矿千周委素技备半办青省列习响约支般史感劳便团往酸历市克何除消构府称太准精值号率族维划选标写存候毛亲快效斯院查江型眼王按格养易置派层片始却专状育厂京识适属圆包火住调满县局照参红细引听该铁价严 ";
        /// <summary>
        /// Each character picks one of these font names at random.
        /// </summary>
        private string[] fontItems ={ "宋体", "华文中宋", "华文宋体", "仿宋_GB2312", "黑体" };
        private Brush[] brushItems ={ Brushes.OliveDrab, Brushes.ForestGreen, Brushes.DarkCyan,
                                   Brushes.LightSlateGray,
                                   Brushes.RoyalBlue, Brushes.SlateBlue, Brushes.DarkViolet,
                                   Brushes.MediumVioletRed,
                                   Brushes.IndianRed, Brushes.Firebrick, Brushes.Chocolate, Brushes.Peru,
                                   Brushes.Goldenrod
                               };

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // codeLength must be "min,max". The max is exclusive, so "4,6" gives codes of 4 or
                // 5 characters.
                string len = ConfigurationManager.AppSettings["codeLength"];
                string[] lengths = len.Split(',');
                string code = GetRand(int.Parse(lengths[0]), int.Parse(lengths[1]));
                // The session keeps the lowercased code, while the image shows the original case.
                Session["code"] = code.ToLower();
                CreateImg(code);
            }
        }

        /// <summary>
        /// 生成随机长度的英文字母
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        private string Rand(int min, int max)
        {
            string result = string.Empty;
            Random ran = new Random();
            int number;
            // The length comes from Random.Next(min, max), so max itself is never reached, and
            // letters are picked only from STR.
            for (int i = ran.Next(min, max); i > 0; i--)
            {
                number = ran.Next(STR.Length);
                result += STR[number].ToString();
            }
            return result;
        }

        private string GetRand(int min, int max)
        {
            // The values num, letter, both and chs pick the pool; a missing setting or any other
            // value uses digits, letters and Chinese characters together.
            string codeType = ConfigurationManager.AppSettings["codeType"];
            if (codeType == null)
            {
                return GetCodeStr(min, max, NUM + STR + STR1);
            }
            switch (codeType)
            {
                case "num":
                    return GetCodeStr(min, max, NUM);
                case "letter":
                    return GetCodeStr(min, max, STR);
                case "both":
                    return GetCodeStr(min, max, NUM + STR);
                case "chs":
                    return GetCodeStr(min, max, STR1);
                default:
                    return GetCodeStr(min, max, NUM + STR + STR1);
            }
        }

        private string GetCodeStr(int min, int max, string str)
        {
            string strcode = string.Empty;
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                for (int i = NextSecure(rng, min, max); i > 0; i--)
                {
                    strcode += str[NextSecure(rng, 0, str.Length)].ToString();
                }
            }
            return strcode;

        }

        /// <summary>
        /// Returns min when the range is empty. Otherwise four random bytes form a uint that is
        /// reduced modulo the range: min 4 and max 6 give value % 2, so 4 or 5. The long arithmetic
        /// keeps max - min from overflowing int.
        /// </summary>
        private static int NextSecure(RandomNumberGenerator rng, int min, int max)
        {
            if (max <= min)
                return min;
            byte[] buffer = new byte[4];
            rng.GetBytes(buffer);
            uint value = BitConverter.ToUInt32(buffer, 0);
            return (int)(min + (long)(value % (ulong)((long)max - min)));
        }

        #region 生成图片
        /// <summary>
        /// 生成图片
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private void CreateImg(string code)
        {
            // A null or blank code writes nothing to the response.
            if (code == null || code.Trim() == string.Empty)
                return;
            // The width allows 22.5 pixels per character, truncated, so 5 characters give 112 by
            // 45, while the characters themselves are placed 20 pixels apart.
            Bitmap image = new System.Drawing.Bitmap((int)(code.Length * 22.5), 45);
            Graphics g = Graphics.FromImage(image);
            try
            {
                //生成随机生成器
                Random random = new Random();
                //画图片的背景
                g.Clear(Color.White);
                random.Next(0, fontItems.Length);
                Font font;
                random.Next(0, brushItems.Length);
                int fontSize;
                //画图片的前景噪音点
                for (int i = 0; i < 30; i++)
                {
                    int x = random.Next(image.Width);
                    int y = random.Next(image.Height);
                    image.SetPixel(x, y, Color.FromArgb(random.Next()));
                }
                //写验证码
                for (int i = 0; i < code.Length; i++)
                {
                    // Font size is 12 to 19 and vertical offset is 0 to 19, since Random.Next
                    // excludes the upper bound.
                    fontSize = random.Next(12, 20);
                    font = new System.Drawing.Font(fontItems[random.Next(fontItems.Length)], fontSize, FontStyle.Regular);
                    g.DrawString(code[i].ToString(), font, brushItems[random.Next(brushItems.Length)], i * 20, random.Next(20));
                    font.Dispose();
                }
                int i1, i2;
                // Warp amplitude is 2 to 5 pixels and phase is 2 to 3 radians.
                i1 = random.Next(2, 6);
                i2 = random.Next(2, 4);
                // The using block disposes the drawn bitmap once the warped copy exists; image
                // then refers to the copy, which the finally block disposes.
                using (Bitmap src = image) image = TwistImage(src, true, i1, i2);
                MemoryStream mem = new MemoryStream();
                image.Save(mem, ImageFormat.Jpeg);
                // ClearContent drops any buffered page output, so the body holds only the JPEG
                // bytes.
                Response.ClearContent();
                Response.ContentType = "image/Jpeg";
                Response.BinaryWrite(mem.ToArray());
                Response.Flush();
            }
            catch (Exception)
            {
            }
            finally
            {
                g.Dispose();
                image.Dispose();
            }
        }
        #endregion

        #region "图片扭曲代码"
        private const double pi = 3.1415926535897931;
        private const double pi2 = 6.283185307179586;
        /// <summary>
        /// With bXDir true, pixel (i, j) moves horizontally by sin(2πj/height + phase) *
        /// dMultValue, truncated toward zero; otherwise it moves vertically by a wave over the
        /// width. Example: height 45, j 0, phase 2 and amplitude 4 give 4 * sin(2) ≈ 3.64, a shift
        /// of 3. Pixels pushed outside the bitmap are dropped, and spots that no pixel lands on
        /// keep the white fill.
        /// </summary>
        public Bitmap TwistImage(Bitmap srcBmp, bool bXDir, double dMultValue, double dPhase)
        {

            Bitmap destBmp = new Bitmap(srcBmp.Width, srcBmp.Height);
            Graphics graph = Graphics.FromImage(destBmp);
            graph.FillRectangle(Brushes.White, 0, 0, destBmp.Width, destBmp.Height);
            graph.Dispose();

            // One full sine period spans the axis the wave runs along.
            double dBaseAxisLen = bXDir ? (double)destBmp.Height : (double)destBmp.Width;

            for (int i = 0; i < destBmp.Width; i++)
            {
                for (int j = 0; j < destBmp.Height; j++)
                {
                    double dx = 0;
                    dx = bXDir ? (pi2 * (double)j) / dBaseAxisLen : (pi2 * (double)i) / dBaseAxisLen;
                    dx += dPhase;
                    double dy = Math.Sin(dx);

                    int nOldX = 0, nOldY = 0;
                    nOldX = bXDir ? i + (int)(dy * dMultValue) : i;
                    nOldY = bXDir ? j : j + (int)(dy * dMultValue);

                    Color color = srcBmp.GetPixel(i, j);
                    if (nOldX >= 0 && nOldX < destBmp.Width
                     && nOldY >= 0 && nOldY < destBmp.Height)
                    {
                        destBmp.SetPixel(nOldX, nOldY, color);
                    }
                }
            }

            return destBmp;
        }
        #endregion
    }
}
