// Stand-in for the outside library Bingo.Infrastructure.Emails, which can't be had here: the two
// types that the site uses, written from its callers. Templates are plain files named
// <templateName>.txt: the first line is the subject, the rest the body; {key} is replaced by the
// value handed for that key.
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;

namespace Bingo.Infrastructure.Emails
{
    /// <summary>
    /// A task that the site runs on a timer every Interval milliseconds, handing DoTask a BingoEmail
    /// that sends from EmailName.
    /// </summary>
    public interface ITimingMailTask
    {
        int Interval { get; }
        string EmailName { get; }
        void DoTask(object obj);
    }

    /// <summary>
    /// Sends template mails from one address through System.Net.Mail, as system.net/mailSettings say.
    /// </summary>
    public class BingoEmail
    {
        private string _from;
        private string _templateFolder;

        public BingoEmail(string from, string templateFolder)
        {
            _from = from;
            _templateFolder = templateFolder;
        }

        public void Send(MailAddress to, string templateName, Dictionary<string, string> values)
        {
            string[] lines = File.ReadAllLines(Path.Combine(_templateFolder, templateName + ".txt"));
            string subject = lines[0];
            string body = string.Join("\n", lines, 1, lines.Length - 1);
            foreach (KeyValuePair<string, string> pair in values)
            {
                subject = subject.Replace("{" + pair.Key + "}", pair.Value);
                body = body.Replace("{" + pair.Key + "}", pair.Value);
            }
            using (MailMessage message = new MailMessage(new MailAddress(_from), to))
            using (SmtpClient client = new SmtpClient())
            {
                message.Subject = subject;
                message.Body = body;
                // Mono's SmtpClient does not take the delivery method and the pickup folder from
                // the config, so they are read here; a relative folder is under the application.
                SmtpSection smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                if (smtp != null && smtp.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    client.PickupDirectoryLocation = Directory.CreateDirectory(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, smtp.SpecifiedPickupDirectory.PickupDirectoryLocation)).FullName;
                }
                client.Send(message);
            }
        }
    }
}
