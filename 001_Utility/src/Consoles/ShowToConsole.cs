/*
 * Writes diagnostic text to the console only when the MsgToConsole app setting is true. WriteLine
 * frames each message between two rule lines so it stands out from surrounding output.
 */
using System;
using System.Configuration;
namespace Utility.Consoles
{
    /// <summary>
    /// ShowToConsole 的摘要说明
    /// </summary>
    public abstract class ShowToConsole
    {
        /// <summary>
        /// Parsed once when the type initialises. A missing or non-boolean setting makes
        /// Boolean.Parse throw and leaves the type unusable.
        /// </summary>
        private readonly static bool MsgToConsole = Boolean.Parse(ConfigurationManager.AppSettings["MsgToConsole"]);

        public static void Write(string msg)
        {
            if (MsgToConsole) Console.Write(msg);
        }
        public static void WriteLine(string msg)
        {
            if (MsgToConsole)
            {
                Console.WriteLine("========================================================================");
                Console.WriteLine(msg);
                Console.WriteLine("========================================================================");
            }
        }
    }
}
