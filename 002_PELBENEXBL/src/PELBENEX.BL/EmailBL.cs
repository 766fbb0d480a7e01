using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Configuration;
using System.Net.Mail;

namespace PELBENEX.BL
{
    public class EmailBL
    {
        public static string GetBodyNewUser(string sUsername, string sPassword)
        {
            return "<html><body>"
                + "<h2>Bienvenido a PELBENEX</h2>"
                + "<p>Se ha creado su usuario en el sistema PELBENEX. Sus datos de acceso son:</p>"
                + "<ul><li><b>Usuario:</b> " + WebUtility.HtmlEncode(sUsername) + "</li>"
                + "<li><b>Contraseña:</b> " + WebUtility.HtmlEncode(sPassword) + "</li></ul>"
                + "<p>Por favor, conserve esta información en un lugar seguro.</p>"
                + "</body></html>";
        }

        /// <summary>Sends an HTML e-mail through the SMTP settings of the program's config file (system.net/mailSettings).</summary>
        public static void SendEmailFullGeneric(string toAddress, string subject, string body, string ccAddress = null, string bccAddress = null, string attachmentPath = null, string replyToAddress = null, string fromAddress = null)
        {
            var smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            using (var message = new MailMessage(fromAddress ?? smtp.From, toAddress, subject, body) { IsBodyHtml = true })
            using (var client = new SmtpClient())
            {
                if (ccAddress != null) message.CC.Add(ccAddress);
                if (bccAddress != null) message.Bcc.Add(bccAddress);
                if (attachmentPath != null) message.Attachments.Add(new Attachment(attachmentPath));
                if (replyToAddress != null) message.ReplyToList.Add(replyToAddress);
                if (client.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    // A relative pickup folder is taken from the program's working directory (its run folder).
                    client.PickupDirectoryLocation = Path.GetFullPath(client.PickupDirectoryLocation);
                    Directory.CreateDirectory(client.PickupDirectoryLocation);
                }
                client.Send(message);
            }
        }
    }
}
