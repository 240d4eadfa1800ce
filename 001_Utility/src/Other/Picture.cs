/*
 * Creates a thumbnail of an image file and saves it under a generated name. The constructor builds
 * a FileConfig from the Signature app setting. CreateLogo first calls SetParameter, which derives
 * the file name and folders from that configuration and the current time and creates the folder.
 * It then scales the image to iWidth and writes it out, leaving iHeight, FilePath and FullFileName
 * readable afterwards.
 */
using System;
using System.Drawing;
using System.Configuration;
using System.IO;
using System.Threading;


namespace Utility.Other
{
    /// <summary>
    /// 
    /// 图片处理的公共类
    /// 
    /// </summary>
    public class Picture
    {
        private string signature;

        private FileConfig fc;

        /// <summary>
        /// Thumbnail width in pixels, which the caller sets before CreateLogo; iHeight is derived
        /// from it.
        /// </summary>
        public int iWidth;
        public int iHeight;

        public string FullFileName;

        public string FilePath;

        private string DateFolder;

        private string fileExt;   //图片扩展

        private string FileName;
        private string _path;
        /// <summary>
        /// Shared by all instances and incremented with Interlocked, so concurrent calls get
        /// distinct suffixes.
        /// </summary>
        private static int seq;
        private ErrorBase err;

        // 构造函数
        // 构造函数初实例化一个FileConfig类
        public Picture()
        {
            err = ErrorHandler.GetErrorHandler();
            signature = ConfigurationManager.AppSettings["Signature"];
            fc = new FileConfig(signature);            
        }
        #region 创建缩略图
        // 创建缩略图，单张创建没有缩放图
        public bool CreateLogo(string oldname)
        {          
            try
            {

                SetParameter(oldname);
                using (Image img = Image.FromFile(oldname))//原图
                {
                    int imgWidth = img.Width;
                    // The height keeps the aspect ratio using integer division: an 800x600 image
                    // with iWidth 200 gives 600*200/800 = 150.
                    int imgHeight = img.Height;

                    Image.GetThumbnailImageAbort myCallback = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                    // 计算缩略图的高度
                    iHeight = imgHeight * iWidth / imgWidth;

                    // 生成缩略图
                    using (Image bitmapNew = img.GetThumbnailImage(iWidth, iHeight, myCallback, System.IntPtr.Zero))
                    {
                        // 保存缩略图
                        bitmapNew.Save(_path);
                    }
                }
            }
            catch
            {
                throw;
            }

            return true;
        }
        #endregion

        #region 通用工具方法
        // 设定参数及获取参数
        // 设定FileName FullFileName FilePath
        // 上传图片的新文件名和全名
        // 上传图片的路径
        private void SetParameter(string filename)
        {
            // Keeps the text after the last backslash, lowercased; with no backslash LastIndexOf
            // returns -1 and the whole string is kept, and the extension is taken the same way
            // after the last dot.
            string tempFilename = filename.Substring(filename.LastIndexOf('\\') + 1).ToLower();
            fileExt = tempFilename.Substring(tempFilename.LastIndexOf('.') + 1);

            // A millisecond timestamp and a sequence number, so two calls within the same
            // millisecond produce different names.
            FileName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + (Interlocked.Increment(ref seq) % 1000).ToString("000") + "." + fileExt;

            // The pattern ends with a dash, so replacing dashes yields year/month/day/ with a
            // trailing slash ready for concatenation.
            DateFolder = DateTime.Now.ToString("yyyy-MM-dd-").Replace('-', '/');

            if (fc.OneFolder)
            {
                FilePath = fc.Directory + DateFolder + fileExt + "/" + fc.Icon;
            }
            else
            {
                FilePath = fc.Directory + fileExt + "/" + fc.Icon;
            }

            FullFileName = FilePath + FileName;
            // Adds the folder root in front and switches to backslashes, giving the disk path the
            // thumbnail is saved to.
            _path = (fc.FolderRoot + FullFileName).Replace('/', '\\');

            // 如果该目录不存在，则创建
            CheckDirectory(Path.GetDirectoryName(_path));
        }

        private void CheckDirectory(string dir)
        {
            // 如果该目录不存在，则创建
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Passed as the abort delegate that GetThumbnailImage requires; returning false never asks
        /// it to stop.
        /// </summary>
        public bool ThumbnailCallback()
        {

            return false;

        }



        #endregion
    }
}
