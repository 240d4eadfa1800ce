/*
 * Stamps an image file onto an uploaded image and writes the result as JPEG. setPlace chooses one
 * of three horizontal and three vertical anchors, and addwaterMark turns them into pixel offsets
 * through setPix. A temporary file named ToFile plus 1 holds the re-encoded upload while it is
 * drawn on.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;


namespace Utility.Other
{
    /// <summary>
    /// WaterMarkPic 的摘要说明
    /// </summary>
    public class WaterMarkPic
    {
        protected int horizontal;  //水平位置

        protected int vertical;
        
        protected int iwidth; //真实坐标

        protected int iheight;


        public WaterMarkPic()
        {
            
        }

        public void setPlace(int h, int v)
        {
            this.horizontal = h;
            this.vertical = v;
        }


        /// <summary>
        /// Position 1 leaves a 25-pixel margin, 2 centres the mark and 3 lines its far edge up with
        /// the image edge. For an 800-wide image and a 200-wide mark, x is 25, 300 or 600. Any
        /// other value keeps the previous offset.
        /// </summary>
        private void setPix(int imageWidth, int imageHeight, int markWidth, int markHeight)
        {
            switch (horizontal)
            {
                case 1:
                    iwidth = 25;
                    break;
                case 2:
                    iwidth = imageWidth / 2 - (markWidth / 2);
                    break;
                case 3:
                    iwidth = imageWidth - markWidth;
                    break;
            }
            switch (vertical)
            {
                case 1:
                    iheight = 25;
                    break;
                case 2:
                    iheight = imageHeight / 2 - (markHeight / 2);
                    break;
                case 3:
                    iheight = imageHeight - markHeight;
                    break;
            }
        }

        public void addwaterMark(string oFile, Stream fle, string ToFile, bool OverWrite)
        {
            // When oFile is missing, nothing is written and fle is left open.
            if(File.Exists(oFile))
            {
                Image bimage = System.Drawing.Image.FromFile(oFile);
                Image image = System.Drawing.Image.FromStream(fle);
                image.Save(ToFile + "1", ImageFormat.Jpeg);
                image.Dispose();
                // Reloading from the JPEG gives a non-indexed bitmap that Graphics.FromImage can
                // draw on.
                image = System.Drawing.Image.FromFile(ToFile + "1");
                fle.Close();

                Graphics g = Graphics.FromImage(image);
                setPix(image.Width, image.Height, bimage.Width, bimage.Height);

                // Source and destination rectangles have the same size, so the mark is drawn at
                // its own pixel scale starting at (iwidth, iheight).
                g.DrawImage(bimage, new Rectangle(iwidth, iheight, image.Width, image.Height)
                            , 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);


                image.Save(ToFile,ImageFormat.Jpeg);

                g.Dispose();
                image.Dispose();
                bimage.Dispose();

                // Deleted only after disposal, because an Image loaded with FromFile keeps its
                // file locked until then.
                File.Delete(ToFile + "1");
            
            }
        }
   
    }
}
