/*
 * Sends HTML emails over SMTP by building an SmtpClient from configuration keys, loading an HTML
 * template from Storage/Templates/Email, appending the caller's nodes into the template's body
 * element and sending the result. The three methods follow the same steps and differ in
 * attachments and configuration section: the first attaches nothing, the second attaches one file
 * from Storage/Temp, and the third attaches two files from Storage/Invoices and reads every
 * setting from Email_Invoice instead of Email. All paths are relative, so they resolve against the
 * process's current working directory.
 */
using HtmlAgilityPack;
using Kernel.Domain.Interfaces;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;

namespace Kernel.Domain.Services
{
    public class EmailService : IEmailService
    {
        /// <summary>
        /// Every SMTP setting and the default sender are looked up through this on each call rather
        /// than being cached in the constructor.
        /// </summary>
        private readonly IConfiguration _config;

        public EmailService(IConfiguration config)
        {
            _config = config;
        }

        /// <summary>
        /// A null or empty from falls back to Email:Credentials:From; template is a file name
        /// resolved under Storage/Templates/Email.
        /// </summary>
        public async Task SendEmail(string from, string to, string subject, HtmlNodeCollection content, string template = "Email_Template.html")
        {
            if (string.IsNullOrEmpty(from))
                from = _config["Email:Credentials:From"];

            // The template check runs before the client and message are built, so a missing
            // template ends the call with FileNotFoundException and nothing is sent.
            if (!File.Exists(Path.Combine("Storage", "Templates", "Email", template)))
                throw new FileNotFoundException();

            try
            {
                SmtpClient smtp = new SmtpClient(_config["Email:Client"]);
                // A missing key gives null, which Convert.ToInt32 turns into 0 and
                // Convert.ToBoolean into false; a non-numeric or non-boolean string throws
                // FormatException.
                smtp.Port = Convert.ToInt32(_config["Email:Port"]);
                smtp.EnableSsl = Convert.ToBoolean(_config["Email:EnableSsl"]);
                smtp.Timeout = Convert.ToInt32(_config["Email:Timeout"]);
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtp.UseDefaultCredentials = Convert.ToBoolean(_config["Email:UseDefaultCredentials"]);
                // This runs after UseDefaultCredentials because that setter replaces Credentials,
                // so this later assignment decides the credentials actually used.
                smtp.Credentials = new NetworkCredential(_config["Email:Credentials:Username"], _config["Email:Credentials:Password"]);

                MailMessage message = new MailMessage();
                // The string may hold several comma-separated addresses, each added as a
                // recipient; a malformed address throws FormatException.
                message.To.Add(to);
                message.From = new MailAddress(from);
                message.Subject = subject;
                message.IsBodyHtml = true;

                HtmlDocument doc = new HtmlDocument();
                doc.Load(Path.Combine("Storage", "Templates", "Email", template));
                // The XPath takes the first element in document order whose class attribute
                // contains the substring email-body. If no element matches, SelectSingleNode
                // returns null and this line throws NullReferenceException.
                doc.DocumentNode.SelectSingleNode("//*[contains(@class, 'email-body')]").AppendChildren(content);
                // OuterHtml of the document node serializes the whole template, including the
                // appended content, as the message body.
                message.Body = doc.DocumentNode.OuterHtml;

                await smtp.SendMailAsync(message);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Follows the same steps as SendEmail, plus one attachment taken from Storage/Temp.
        /// </summary>
        public async Task SendEmailReport(string from, string to, string subject, HtmlNodeCollection content, string file, string template = "Email_Template.html")
        {
            if (string.IsNullOrEmpty(from))
                from = _config["Email:Credentials:From"];

            if (!File.Exists(Path.Combine("Storage", "Templates", "Email", template)))
                throw new FileNotFoundException();

            // Unlike the template, this path is not checked for existence before it is used.
            string attachement = Path.Combine("Storage", "Temp", file);

            try
            {
                SmtpClient smtp = new SmtpClient(_config["Email:Client"]);
                smtp.Port = Convert.ToInt32(_config["Email:Port"]);
                smtp.EnableSsl = Convert.ToBoolean(_config["Email:EnableSsl"]);
                smtp.Timeout = Convert.ToInt32(_config["Email:Timeout"]);
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtp.UseDefaultCredentials = Convert.ToBoolean(_config["Email:UseDefaultCredentials"]);
                smtp.Credentials = new NetworkCredential(_config["Email:Credentials:Username"], _config["Email:Credentials:Password"]);

                using MailMessage message = new MailMessage();
                message.To.Add(to);
                message.From = new MailAddress(from);
                message.Subject = subject;
                message.IsBodyHtml = true;
                // The using declaration on message disposes its attachments when the method ends,
                // which releases the file this opens.
                message.Attachments.Add(new Attachment(attachement));

                HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
                doc.Load(Path.Combine("Storage", "Templates", "Email", template));
                doc.DocumentNode.SelectSingleNode("//*[contains(@class, 'email-body')]").AppendChildren(content);
                message.Body = doc.DocumentNode.OuterHtml;

                await smtp.SendMailAsync(message);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses the Email_Invoice section for every setting, including the default sender, and
        /// attaches two files from Storage/Invoices.
        /// </summary>
        public async Task SendEmailReportInvoce(string from, string to, string subject, HtmlNodeCollection content, string file, string file_xml, string template = "Email_Template.html")
        {
            if (string.IsNullOrEmpty(from))
                from = _config["Email_Invoice:Credentials:From"];

            if (!File.Exists(Path.Combine("Storage", "Templates", "Email", template)))
                throw new FileNotFoundException();

            string attachement = Path.Combine("Storage", "Invoices", file);
            // Both attachments share the Storage/Invoices folder, and neither path is checked
            // before Attachment opens it.
            string attachement_xml = Path.Combine("Storage", "Invoices", file_xml);

            try
            {
                SmtpClient smtp = new SmtpClient(_config["Email_Invoice:Client"]);
                smtp.Port = Convert.ToInt32(_config["Email_Invoice:Port"]);
                smtp.EnableSsl = Convert.ToBoolean(_config["Email_Invoice:EnableSsl"]);
                smtp.Timeout = Convert.ToInt32(_config["Email_Invoice:Timeout"]);
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtp.UseDefaultCredentials = Convert.ToBoolean(_config["Email_Invoice:UseDefaultCredentials"]);
                smtp.Credentials = new NetworkCredential(_config["Email_Invoice:Credentials:Username"], _config["Email_Invoice:Credentials:Password"]);

                using MailMessage message = new MailMessage();
                message.To.Add(to);
                message.From = new MailAddress(from);
                message.Subject = subject;
                message.IsBodyHtml = true;
                message.Attachments.Add(new Attachment(attachement));
                message.Attachments.Add(new Attachment(attachement_xml));

                HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
                doc.Load(Path.Combine("Storage", "Templates", "Email", template));
                doc.DocumentNode.SelectSingleNode("//*[contains(@class, 'email-body')]").AppendChildren(content);
                message.Body = doc.DocumentNode.OuterHtml;

                await smtp.SendMailAsync(message);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
