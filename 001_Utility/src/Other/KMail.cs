/*
 * Sends email through an SMTP server with credentials, either from settings read from appSettings
 * or from values passed by the caller. Each method builds a MailMessage, sends it through an
 * SmtpClient, disposes both, and turns any exception into a logged error and a false result.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Mail;
using System.Net;
using System.Configuration;

namespace Utility.Other
{
    /// <summary>
    /// Abstract with only static members, so it is used without instances.
    /// </summary>
    public abstract class KMail
    {
        /// <summary>
        /// Static fields are read once, when the type is first used, so later configuration changes
        /// are not seen.
        /// </summary>
        private static string Smtp=ConfigurationManager.AppSettings["smtp"];
        private static string SFrom = ConfigurationManager.AppSettings["sfrom"];
        private static string SMail = ConfigurationManager.AppSettings["smail"];
        private static string User = ConfigurationManager.AppSettings["suser"];
        private static string Pass = ConfigurationManager.AppSettings["spass"];
        private static string Stitle = ConfigurationManager.AppSettings["stitle"];



        public static bool Send(string to, string title, string body, bool isHtml)
        {
            try
            {
                // The sender is the display name followed by the address in angle brackets.
                using (MailMessage Message = new MailMessage(SFrom + "<" + SMail + ">", to))
                {
                    if (String.IsNullOrEmpty(Stitle))
                    {
                        Message.Subject = title;
                    }
                    else
                    {
                        // A title of "Reset" with a site title of "Portal" gives the subject
                        // "Reset—Portal".
                        Message.Subject = title + "—" + Stitle;
                    }
                    Message.Body = body;
                    // Encoding.Default is the machine's ANSI code page on .NET Framework.
                    Message.BodyEncoding = Encoding.Default;
                    Message.IsBodyHtml = isHtml;
                    using (SmtpClient client = new SmtpClient(Smtp))
                    {
                        client.Credentials = new NetworkCredential(User, Pass);
                        client.Send(Message);
                    }
                };
                return true;
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                return false;
            }

        }

        /// <summary>
        /// Uses only the given server, sender and credentials. No site title is appended to the
        /// subject.
        /// </summary>
        public static bool SendMailTo(string smtp, string from, string user, string pass, string to, string title, string body, bool isHtml)
        {
            try
            {
                using (MailMessage Message = new MailMessage(from, to))
                {
                    Message.Subject = title;
                    Message.Body = body;
                    Message.BodyEncoding = Encoding.Default;
                    Message.IsBodyHtml = isHtml;
                    using (SmtpClient client = new SmtpClient(smtp))
                    {
                        client.Credentials = new NetworkCredential(user, pass);
                        client.Send(Message);
                    }
                };
                return true;
            }
            catch (Exception ex)
            {
                ErrorHandler.ErrTarget.SaveExceptionToLog(ex);
                return false;
            }
        }
    }
}
