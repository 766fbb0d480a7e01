/*
 * Checks that creating a user e-mails its credentials, by reading the .eml files dropped in the
 * SMTP pickup directory set in the test configuration. MailFor polls that folder, decodes base64
 * bodies and returns the one mail naming a given user. The test clears the folder first, creates
 * two users, and switches the EmailSendLocal parameter in between, restoring it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using PELBENEX.BL;
using PELBENEX.DA;
using Xunit;

namespace PELBENEX.Tests
{
    public class EmailTests
    {
        /// <summary>Waits for the .eml in the folder that names the user, and returns its headers and decoded text.</summary>
        public static string MailFor(string folder, string username)
        {
            // Polls 100 times with 100 ms sleeps, about ten seconds, since the mail may reach the
            // folder after the call returns.
            for (int i = 0; i < 100; i++)
            {
                var mails = (Directory.Exists(folder) ? Directory.GetFiles(folder, "*.eml") : new string[0]).Select(f =>
                {
                    var text = File.ReadAllText(f);
                    // Only the first base64 part is decoded and appended to the raw text, so
                    // headers and body can both be searched.
                    var base64 = Regex.Match(text, "Content-Transfer-Encoding: base64\\s+([A-Za-z0-9+/=\\s]+)");
                    return base64.Success ? text + Encoding.UTF8.GetString(Convert.FromBase64String(base64.Groups[1].Value)) : text;
                }).Where(t => t.Contains(username + "<")).ToList();
                if (mails.Count > 0)
                    return Assert.Single(mails);
                Thread.Sleep(100);
            }
            throw new TimeoutException("No e-mail for " + username + " in " + folder);
        }

        [Fact]
        public void CreatingAUserMailsItsCredentialsAsTheParametersSay()
        {
            Site.Init();
            var smtp = (SmtpSection)System.Configuration.ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            var folder = Path.GetFullPath(smtp.SpecifiedPickupDirectory.PickupDirectoryLocation);
            // Old mails are removed so that one from an earlier run cannot match.
            foreach (var old in Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0])
                File.Delete(old);

            var user = UserBL.CreateUser("Ana", "López", "", "", "ana@pelbenex.local", null, 1);
            var mail = MailFor(folder, user.Username);
            Assert.Contains("To: ana@pelbenex.local", mail);
            // The password is looked for HTML-encoded, as the mail body carries it.
            Assert.Contains(WebUtility.HtmlEncode(user.Password), mail);

            // With EmailSendLocal set to YES, the same call must send to the EmailLocalAccount
            // parameter instead of the given address. The finally block puts NO back even if an
            // assertion fails.
            ParameterBL.SaveParameters(new List<SysParameters> { new SysParameters { Name = "EmailSendLocal", Value = "YES" } });
            try
            {
                var second = UserBL.CreateUser("Ana", "López", "", "", "ana@pelbenex.local", null, 1);
                mail = MailFor(folder, second.Username);
                Assert.Contains("To: " + ParameterBL.GetParameterValue("EmailLocalAccount"), mail);
            }
            finally
            {
                ParameterBL.SaveParameters(new List<SysParameters> { new SysParameters { Name = "EmailSendLocal", Value = "NO" } });
            }
        }
    }
}
