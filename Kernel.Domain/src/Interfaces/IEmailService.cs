/*
 * Declares three asynchronous senders that take the body as an HtmlAgilityPack HtmlNodeCollection
 * and default the template to "Email_Template.html". The report variant adds one file argument and
 * the invoice variant adds a second, file_xml.
 */
using HtmlAgilityPack;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kernel.Domain.Interfaces
{
    public interface IEmailService
    {
        Task SendEmail(string from, string to, string subject, HtmlNodeCollection content, string template = "Email_Template.html");
        Task SendEmailReport(string from, string to, string subject, HtmlNodeCollection content, string file, string template = "Email_Template.html");
        Task SendEmailReportInvoce(string from, string to, string subject, HtmlNodeCollection content, string file, string file_xml, string template = "Email_Template.html");
    }
}
