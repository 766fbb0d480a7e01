/*
 * Builds HTML mail bodies and sends HTML mail with the smtp settings from the configuration file.
 * The new-user body shows the username and password. The sender reads the smtp section on each
 * call and sets up a fresh client for either a pickup folder or a network server.
 */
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
        /// <summary>
        /// Both values are HTML-encoded so characters such as &lt; or &amp; show as text instead of
        /// markup.
        /// </summary>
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

        /// <summary>Sends an HTML e-mail through the SMTP settings of the program's config file (system.net/mailSettings),
        /// set on the client here since Mono's SmtpClient takes only the sender from them.</summary>
        public static void SendEmailFullGeneric(string toAddress, string subject, string body, string ccAddress = null, string bccAddress = null, string attachmentPath = null, string replyToAddress = null, string fromAddress = null)
        {
            var smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            // Without fromAddress the configured From is the sender; the message, with any
            // attachment, and the client are disposed when the using block ends.
            using (var message = new MailMessage(fromAddress ?? smtp.From, toAddress, subject, body) { IsBodyHtml = true })
            using (var client = new SmtpClient { DeliveryMethod = smtp.DeliveryMethod })
            {
                if (ccAddress != null) message.CC.Add(ccAddress);
                if (bccAddress != null) message.Bcc.Add(bccAddress);
                if (attachmentPath != null) message.Attachments.Add(new Attachment(attachmentPath));
                if (replyToAddress != null) message.ReplyToList.Add(replyToAddress);
                // In pickup mode the mail is written as a file into that folder instead of going
                // to a server.
                if (smtp.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    // A relative pickup folder is taken from the program's working directory (its run folder).
                    client.PickupDirectoryLocation = Path.GetFullPath(smtp.SpecifiedPickupDirectory.PickupDirectoryLocation);
                    // Creates the folder if it is missing; an existing folder is left as it is.
                    Directory.CreateDirectory(client.PickupDirectoryLocation);
                }
                else
                {
                    client.Host = smtp.Network.Host;
                    client.Port = smtp.Network.Port;
                    client.EnableSsl = smtp.Network.EnableSsl;
                    // Credentials are set only when a user name is configured; otherwise the
                    // client connects without them.
                    if (!string.IsNullOrEmpty(smtp.Network.UserName))
                        client.Credentials = new NetworkCredential(smtp.Network.UserName, smtp.Network.Password);
                }
                // Errors from Send are not caught here and reach the caller.
                client.Send(message);
            }
        }
    }
}
