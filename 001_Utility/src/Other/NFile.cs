/*
 * Stores uploaded or local files under a configured root with generated unique names, and can also
 * make thumbnails and delete stored files. The constructor loads a FileConfig row from NF_Config
 * using the Signature appSetting. Each save calls SetParameter, which fills the public name and
 * path fields, creates the target folder and sets the private disk path. The save, CreateThumbnail
 * and the cleanup all use that disk path. A save rejects extensions missing from the allow list,
 * and any failure deletes the partly written file before rethrowing.
 */
using System;
using System.Web;
using System.IO;
using System.Configuration;
using System.Data;
using Utility.DB;
using System.Data.SqlClient;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading;

namespace Utility.Other
{
    public class NFile
    {
        ErrorBase err;
        private string signature;
        private FileConfig fc;

        public string FileName;
        public string FileExt;
        public string FilePath;
        /// <summary>
        /// Path under the root using '/', such as the stored file's web-relative location.
        /// </summary>
        public string FullFileName;
        /// <summary>
        /// Original file name without folders, in lower case.
        /// </summary>
        public string _FileName;
        public string DateFolder;
        public string FileSize;
        /// <summary>
        /// Full disk path of the last saved file, with backslashes.
        /// </summary>
        private string _path;
        /// <summary>
        /// Static counter shared by all instances and threads, used to separate names created in
        /// the same millisecond.
        /// </summary>
        private static int seq;

        public NFile()
        {
            err = ErrorHandler.GetErrorHandler();
            signature = ConfigurationManager.AppSettings["Signature"];
            fc = new FileConfig(signature);
        }

        public void SaveWebFile(HttpPostedFile file)
        {
            try
            {
                SetParameter(file.FileName);
                // The allow list is split on runs of non-word characters, so "jpg,png|gif" gives
                // jpg, png and gif. The comparison is case-sensitive against the lower-cased
                // extension, so entries must be lower case.
                if (FileExt == "" || Array.IndexOf(Regex.Split(fc.Allow, @"\W+"), FileExt) < 0)
                {
                    throw new Exception("Invalid file Ext, refuse to receive.");
                }
                // Sizes use 1000 bytes per KB, so 2500 bytes gives "2.5KB".
                FileSize = (double)file.ContentLength / 1000 + "KB";
                file.SaveAs(_path);
            }
            catch
            {
                // Removes whatever was written before the failure, then rethrows the original
                // exception.
                if (System.IO.File.Exists(_path))
                {
                    System.IO.File.Delete(_path);
                }
                throw;
            }
        }

        public void SaveByte(string fileName,byte[] file)
        {
            try
            {
                SetParameter(fileName);
                if (FileExt == "" || Array.IndexOf(Regex.Split(fc.Allow, @"\W+"), FileExt) < 0)
                {
                    throw new Exception("Invalid file Ext, refuse to receive.");
                }
                FileSize = (double)file.Length / 1000 + "KB";
                System.IO.File.WriteAllBytes(_path, file);
            }
            catch
            {
                if (System.IO.File.Exists(_path))
                {
                    System.IO.File.Delete(_path);
                }
                throw;
            }
        }

        public void SaveLocal(string fileName)
        {
            try
            {
                SetParameter(fileName);
                if (FileExt == "" || Array.IndexOf(Regex.Split(fc.Allow, @"\W+"), FileExt) < 0)
                {
                    throw new Exception("Invalid file Ext, refuse to receive.");
                }
                // File.Copy throws if the target exists. The size is then read from the source
                // file.
                System.IO.File.Copy(fileName, _path);
                FileStream fs = System.IO.File.Open(fileName, FileMode.Open, FileAccess.Read);
                FileSize = (double)fs.Length / 1000 + "KB";
                fs.Close();
            }
            catch
            {
                if (System.IO.File.Exists(_path))
                {
                    System.IO.File.Delete(_path);
                }
                throw;
            }
        }

        /// <summary>
        /// Per-instance counter that numbers thumbnails from 0.
        /// </summary>
        int thumbnailCount;
        /// <summary>
        /// Must follow a save on the same instance because it reads _path. iheight is ignored and
        /// recomputed.
        /// </summary>
        public void CreateThumbnail(int iwidth, int iheight)
        {
            try
            {
                using (Image img = Image.FromFile(_path))
                {
                    int owidth = img.Width;
                    int oheight = img.Height;

                    Image.GetThumbnailImageAbort abort = new Image.GetThumbnailImageAbort(ThumbnailCallback);
                    // The height keeps the aspect ratio with integer division, so an 800x600 image
                    // at width 200 gets height 150.
                    iheight = oheight * iwidth / owidth;

                    using (Image newimg = img.GetThumbnailImage(iwidth, iheight, abort, IntPtr.Zero))
                    {
                        // A generated name such as 20xx...123.jpg becomes ..._0.jpg. FullFileName
                        // is overwritten with the thumbnail path, so read the original path before
                        // calling.
                        FullFileName = FilePath + FileName.Replace(".", "_" + (thumbnailCount++) + ".");
                        newimg.Save(((fc.FolderRoot) + FullFileName).Replace('/', '\\'));
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        private void SetParameter(string filename)
        {
            // Only backslashes count as separators, so "C:\x\A.JPG" gives "a.jpg".
            _FileName = filename.Substring(filename.LastIndexOf('\\') + 1).ToLower();
            // A name without a dot gives the whole name as its extension. A name ending in a dot
            // gives "", which the saves reject.
            FileExt = _FileName.Substring(_FileName.LastIndexOf('.') + 1);
            // The name is a timestamp to the millisecond plus a three-digit counter, so counter
            // 1234 adds "234".
            FileName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + (Interlocked.Increment(ref seq) % 1000).ToString("000") + "." + FileExt;
            // Gives yyyy/MM/dd/ for the current day.
            DateFolder = DateTime.Now.ToString("yyyy-MM-dd-").Replace('-', '/');
            // With Directory "up/" and extension jpg, the path is up/yyyy/MM/dd/jpg/ with a folder
            // per day, or up/jpg/ otherwise.
            if (fc.OneFolder == true)
            {
                FilePath = fc.Directory + DateFolder + FileExt + "/";
            }
            else
            {
                FilePath = fc.Directory + FileExt + "/";
            }
            FullFileName = FilePath + FileName;
            // The folder is created before the file name is added, so _path ends as the full file
            // path.
            _path = ((fc.FolderRoot) + FilePath).Replace('/', '\\');
            CheckDirectory(_path);
            _path += FileName;
        }

        private void CheckDirectory(string dir)
        {
            if (System.IO.Directory.Exists(dir) == false)
            {
                System.IO.Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Required by the GetThumbnailImage signature. Returning false means the thumbnail is
        /// never aborted.
        /// </summary>
        public bool ThumbnailCallback()
        {
            return false;
        }

        public void Delete(string[] filename)
        {
            foreach(string s in filename)
            {
                Delete(s);
            }
        }

        /// <summary>
        /// filename is relative to FolderRoot, with '/' converted to '\'. A missing file is
        /// ignored.
        /// </summary>
        public void Delete(string filename)
        {
            if (System.IO.File.Exists(((fc.FolderRoot) + filename).Replace('/', '\\')))
            {
                System.IO.File.Delete(((fc.FolderRoot) + filename).Replace('/', '\\'));
            }
            return;
        }

    }

    /// <summary>
    /// Storage settings loaded from the NF_Config row for one signature. A missing row throws, so
    /// NFile cannot be constructed without it.
    /// </summary>
    class FileConfig
    {
        public string WebUrl;
        public string FolderRoot;
        public string Directory;
        public bool OneFolder=false;
        public string Allow;
        public string Img;
        public string Icon;

        public FileConfig(string signature)
        {
            using (SqlConnection conn = new SqlConnection(SqlHelper.ConnectionString))
            {
                SqlDataReader dr = SqlHelper.ExecuteReader(conn, CommandType.Text, "select * from NF_Config where Signature=@Signature",
                    new SqlParameter[] { new SqlParameter("@Signature", signature) });
                if (dr.Read())
                {
                    WebUrl = dr["webUrl"].ToString();
                    FolderRoot = dr["FolderRoot"].ToString();
                    Directory = dr["Directory"].ToString();
                    Allow = dr["allow"].ToString();
                    Img = dr["imgdir"].ToString();
                    Icon = dr["icondir"].ToString();
                    // Only a stored true enables per-day folders. A false or DBNull value leaves
                    // OneFolder false.
                    if (dr["oneDateOneFolder"].Equals(true))
                    {
                        OneFolder = true;
                    }
                    dr.Close();
                }
                else
                {
                    throw new Exception("Not signature:" + signature + " in NF_Config");
                }
            };
        }
    }
}
