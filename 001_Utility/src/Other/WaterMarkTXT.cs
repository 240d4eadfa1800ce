/*
 * Draws a line of text onto an uploaded image and saves it to ToFile. Place, font, colour and text
 * must all be set first: setPix measures the text length, DrawString needs a font, and an unset
 * colour is Color.Empty, whose zero alpha draws nothing. As with the picture watermark, the upload
 * makes a round trip through a JPEG temp file named ToFile plus 1.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;


namespace Utility.Other
{
    /// <summary>
    /// WaterMarkTXT 的摘要说明
    /// </summary>
    public class WaterMarkTXT
    {
        protected int horizontal;  //水平位置

        protected int vertical;

        protected Font Font;

        protected Color Color;

        protected string T;  //文字

        protected int iwidth; //真实坐标

        protected int iheight;


        public WaterMarkTXT()
        {
            
        }

        /// <summary>
        /// 水印显示位置
        /// </summary>
        /// <param name="h">水平位置：1表示左边，2表示中部，3表示右边</param>
        /// <param name="v">垂直位置：1表示上边，2表示中部，3表示下边</param>
        public void setPlace(int h, int v)
        {
            this.horizontal = h;
            this.vertical = v;
        }

        /// <summary>
        /// 设置字型
        /// </summary>
        public void setFont(Font f)
        {
            this.Font = f;
        }

        /// <summary>
        /// 设设色彩
        /// </summary>
        public void setColor(Color c)
        {
            this.Color = c;
        }

        /// <summary>
        /// 要显示的水印文字信息
        /// </summary>
        public void setText(string s)
        {
            this.T = s;
        }

        /// <summary>
        /// 添加文字水印
        /// </summary>
        /// <param name="fle">原图片流</param>
        /// <param name="ToFile">存成文件路径</param>
        public void addwaterMark(Stream fle, string ToFile, bool OverWrite)
        {
            SolidBrush brush = new SolidBrush(this.Color);
                
            System.Drawing.Image image = System.Drawing.Image.FromStream(fle);
            image.Save(ToFile + "1", ImageFormat.Jpeg);
            image.Dispose();
            // Reloading from the JPEG temp file gives a non-indexed bitmap to draw on. That file
            // stays locked until this image is disposed, which is why the delete comes last.
            image = System.Drawing.Image.FromFile(ToFile +"1");

            Graphics g = Graphics.FromImage(image);

            g.DrawImage(image, 0, 0, image.Width, image.Height);//把原图画上去

            setPix(image.Width, image.Height);

            g.DrawString(T, Font, brush, iwidth, iheight);

            g.Dispose();
            brush.Dispose();

            //保存图片
            image.Save(ToFile);

            image.Dispose();

            fle.Close();

            File.Delete(ToFile + "1");
        }

        /// <summary>
        /// 设置绝对坐标
        /// </summary>
        private void setPix(int width, int height)
        {
            // Text width is estimated from the character count rather than measured. Centring
            // moves left 3 pixels per character, and right alignment reserves 10 per character
            // plus a 25-pixel margin, so an 800-wide image and 5 characters give x of 385 or 725.
            // Vertically, 2 puts the text top at mid-height and 3 at height minus 40; other values
            // keep the previous offset.
            switch (horizontal)
            {
                case 1:
                    iwidth = 25;
                    break;
                case 2:
                    iwidth = width / 2 - (T.Length * 3);
                    break;
                case 3:
                    iwidth = width - (T.Length * 10) - 25;
                    break;
            }
            switch (vertical)
            {
                case 1:
                    iheight = 25;
                    break;
                case 2:
                    iheight = height / 2;
                    break;
                case 3:
                    iheight = height - 15 - 25;
                    break;
            }
        }


    }
}
