/*
 * Builds a technical-support email and opens it in the system's mail handler through a mailto URI
 * instead of sending it directly. SendSupportMail puts together a subject with the current local
 * time and a body from SystemInfo. When asked, it appends the newest lines of today's UDP, TCP,
 * connection and QR connection logs from GetLastLogs. It then passes everything to SendMailToURI.
 * That method escapes each part, joins them into one URI and starts it through the shell. Failures
 * come back as strings rather than exceptions, and an empty string means the URI was launched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using WpsGoWifi.Properties;

namespace WpsGoWifi.Tools
{
    /// <remarks>
    /// 使用方式：<br />
    ///   string strErr = MailToUtility.SendMailToURI(vAddress, vCC, vBcc, strSubject, strBody);<br />
    /// </remarks>
    internal static class MailToUtility
    {
        /// <summary>
        /// Sends the support mail.
        /// </summary>
        /// <param name="withLog">if set to <c>true</c> [with log].</param>
        /// <returns></returns>
        public static string SendSupportMail(bool withLog)
        {
            string strSubject = Resources.TitleMessage + " - Technology Support Request" + 
                " (" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ")";
            
            // Get basic system info, such as OS and .net version
            string msgBody = SystemInfo.GetFullSystemInfo() + "\n ";
            
            // Get the log contents including UDP, TCP, and connection
            if (withLog)
            {
                // GetLastLogs does not throw. If reading fails, its text ends with the exception
                // message, and that message is mailed as part of the body.
                string msg = GetLastLogs();
                msgBody += "\n\n[Error Logs]\n" + msg;
            }

            // Send mail with required header
            List<string> emailAddress = new List<string>() { "support@vendor.example"};
            // The SendMailToURI result is returned unchanged: empty on success, the full exception
            // text otherwise.
            string error = SendMailToURI(emailAddress, null, null, strSubject, msgBody);
            return error;
        }

        /// <summary>
        /// Gets the last logs.
        /// </summary>
        /// <returns></returns>
        private static string GetLastLogs()
        {
            // Content starts empty, so if none of today's log files exist, the "[Error Logs]"
            // header in the mail is followed by nothing.
            string content = string.Empty;
            string strDear = Logger.GetLogPath();
            try
            {
                string filePath;

                // UDP
                string fileName = "Udp" + DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log";
                // Each file name is a fixed prefix plus today's date as eight yyyyMMdd digits in
                // the invariant culture, so only files for the current day are read.
                filePath = Path.Combine(strDear, fileName);
                if (File.Exists(filePath))
                {
                    // ReadAllLines loads the whole file into memory, even though only its last ten
                    // lines are used.
                    string[] log = File.ReadAllLines(filePath);
                    if (log.Length > 0)
                    {
                        content += "UDP:\n";
                        // Example: a 25-line file gives tail = 10, and i runs from 24 down to 15.
                        // A 3-line file gives tail = 3, and i runs 2, 1, 0. Either way, the newest
                        // lines come first.
                        int tail = Math.Min(log.Length, 10);
                        for (int i = log.Length - 1; i >= log.Length - tail; i--)
                        {
                            content += log[i] + System.Environment.NewLine;
                        }
                    }
                }

                // TCP
                fileName = "Tcp" + DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log";
                filePath = Path.Combine(strDear, fileName);
                if (File.Exists(filePath))
                {
                    string[] log = File.ReadAllLines(filePath);
                    if (log.Length > 0)
                    {
                        content += "TCP:\n";
                        int tail = Math.Min(log.Length, 10);
                        for (int i = log.Length - 1; i >= log.Length - tail; i--)
                        {
                            content += log[i] + System.Environment.NewLine;
                        }
                    }
                }

                // Connection
                fileName = "Connect" + DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log";
                filePath = Path.Combine(strDear, fileName);
                if (File.Exists(filePath))
                {
                    string[] log = File.ReadAllLines(filePath);
                    if (log.Length > 0)
                    {
                        content += "Connection:\n";
                        int tail = Math.Min(log.Length, 10);
                        for (int i = log.Length - 1; i >= log.Length - tail; i--)
                        {
                            content += log[i] + System.Environment.NewLine;
                        }
                    }
                }

                // QR Code Connection
                fileName = "QrCodeConnect" + DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log";
                filePath = Path.Combine(strDear, fileName);
                if (File.Exists(filePath))
                {
                    string[] log = File.ReadAllLines(filePath);
                    if (log.Length > 0)
                    {
                        content += "QR Connection:\n";
                        int tail = Math.Min(log.Length, 10);
                        for (int i = log.Length - 1; i >= log.Length - tail; i--)
                        {
                            content += log[i] + System.Environment.NewLine;
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Any I/O error, such as a file that cannot be opened, stops reading the remaining
                // files. The message is appended after the sections already collected.
                content += ex.Message;
            }

            return content;
        }

        /// <summary>
        /// Gets the region information.
        /// </summary>
        /// <returns></returns>
        private static string GetRegionInfo()
        {
            // Produces a "[Locale]" section holding the English name of the current UI culture,
            // between blank lines.
            string contents = "\n\n[Locale]\n" + System.Globalization.CultureInfo.CurrentUICulture.EnglishName + "\n";
            return contents;
        }

        /// <summary>
        /// Sends mail to URI.
        /// <para>none | Success</para>
        /// <para>String | Message</para>
        /// </summary>
        /// <param name="vAddress">URI list.</param>
        /// <param name="vCC">CC URI list.</param>
        /// <param name="vBCC">BCC URI list.</param>
        /// <param name="strSubject">Subject message.</param>
        /// <param name="strBody">Body message.</param>
        /// <returns>The error message.</returns>
        public static string SendMailToURI(List<string> vAddress, List<string> vCC, 
            List<string> vBCC, string strSubject, string strBody)
        {
            // Result has the form mailto:a;b?subject=...&body=...&cc=...&bcc=..., with each clause
            // present only if it has content.
            string strMail = "mailto:";

            try
            {
                // Email address
                if (vAddress != null && vAddress.Count > 0)
                {
                    // Addresses are joined with ';'. EscapeUriString leaves reserved characters
                    // such as ';' and '@' as they are, so the separator and the addresses stay
                    // readable to the mail handler.
                    string strAddress = string.Join(";", vAddress);
                    if (!String.IsNullOrEmpty(strAddress))
                        strMail += Uri.EscapeUriString(strAddress);
                }

                // The '?' is always added, so a call with no subject, body, CC or BCC produces a
                // URI ending in '?'.
                strMail += "?";

                // Having subject, body, CC or BCC at the same time might cause the URI function
                // to work unstablely, so needs to use '&' to connect it. 
                List<string> vClause1 = new List<string>();
                // Subject and body use EscapeDataString, which also escapes '&', '=', '?' and '#'.
                // Text containing them therefore cannot split into extra query parameters, and
                // line breaks become %0A.
                if (!String.IsNullOrEmpty(strSubject))
                    vClause1.Add("subject=" + Uri.EscapeDataString(strSubject));
                if (!String.IsNullOrEmpty(strBody))
                    vClause1.Add("body=" + Uri.EscapeDataString(strBody));

                if (vCC != null && vCC.Count > 0)
                {
                    string strCC = string.Join(";", vCC);
                    if (!String.IsNullOrEmpty(strCC))
                        vClause1.Add("cc=" + Uri.EscapeUriString(strCC));
                }
                if (vBCC != null && vBCC.Count > 0)
                {
                    string strBCC = string.Join(";", vBCC);
                    if (!String.IsNullOrEmpty(strBCC))
                        vClause1.Add("bcc=" + Uri.EscapeUriString(strBCC));
                }

                // With no clauses, Join returns an empty string; otherwise the clauses appear in
                // the order subject, body, cc, bcc.
                strMail += string.Join("&", vClause1);

                // UseShellExecute = true lets the operating system pass the mailto URI to the
                // registered mail handler; without it, Process.Start would try to run the string
                // as an executable.
                System.Diagnostics.Process.Start(new ProcessStartInfo(strMail) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Returns the full exception text, including the stack trace, not just the
                // message.
                return ex.ToString();
            }

            return string.Empty;
        }
    }
}
