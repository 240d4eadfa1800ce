using System.Text;

namespace Utility.Other
{
    /// <summary>
    /// 文件编码
    /// </summary>
    public abstract class Encode
    {
        /// <summary>
        /// UTF8无BOM编码
        /// </summary>
        public static UTF8Encoding NoBom_UTF8 = new UTF8Encoding(false);
    }
}
