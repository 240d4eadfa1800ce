/*
 * Writes small script blocks into the current HTTP response, or returns them as strings, for
 * alerts, confirm branches, redirects and arbitrary script. Message and URL text goes through
 * JavaScriptStringEncode so it fits inside single-quoted literals. The Confirm branches and the
 * Run and GetRun bodies are inserted as raw script.
 */
using System.Web;

namespace Utility.Other
{
    public abstract class JsShow
    {
        public static void MsgShow(string s)
        {
            HttpContext.Current.Response.Write("<script>alert('" + HttpUtility.JavaScriptStringEncode(s) + "');</script>");
        }
        public static void Confirm(string s, string express, string express1)
        {
            // express runs when the user accepts the dialog and express1 when they cancel.
            HttpContext.Current.Response.Write("<script>if(confirm('" + HttpUtility.JavaScriptStringEncode(s) + "')){" + express + "}else{" + express1 + "}</script>");
        }

        public static void Redirect(string s)
        {
            HttpContext.Current.Response.Write("<script> document.location='" + HttpUtility.JavaScriptStringEncode(s) + "'; </script>");
        }

        public static void Run(string s)
        {
            HttpContext.Current.Response.Write("<script> " + s + " </script>");
        }

        public static string GetShow(string s)
        {
            return "<script>alert('" + HttpUtility.JavaScriptStringEncode(s) + "');</script>";
        }

        public static string GetRun(string s)
        {
            return "<script> " + s + " </script>";
        }
    }

}
