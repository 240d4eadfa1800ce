/*
 * Produces sequence codes: ToString parses num as an int, adds one and zero-pads the result to len
 * digits (len at most 10), so 112 with len 6 gives 000113; the overload prefixes parent.
 */
namespace Utility.ID
{
    public abstract class CharHelper
    {
        const string format = "0000000000";
        /// <summary>
        /// 将一个数字生成一个固定长度的字符串  比如 传入 112 长度为6生成000112
        /// </summary>
        /// <param name="num"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string ToString(object num, int len)
        {
            return (int.Parse(num.ToString())+1).ToString(format.Substring(0, len));
        }
        public static string ToString(string parent, object num, int len)
        {
            return parent + ToString(num, len);
        }
    }
}
