/*
 * Renders the header page of a quoter PDF as an HTML file and returns that file's base name. It
 * loads one quoter with its branch, the branch's state and municipality, the patient and the user.
 * It then opens the header template and appends stylesheet links and, when the branch has a logo,
 * an embedded image. Each data field goes into the template element whose class contains a given
 * marker, with text HTML-encoded. The filled document is saved under Storage/Temp.
 */
using HtmlAgilityPack;
using Kernel.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Kernel.Domain.Utilities
{
    public partial class ICreatePdfUtility
    {


        /// <summary>
        /// The returned string is the bare file name: the saved file is
        /// Storage/Temp/&lt;name&gt;.html, relative to the working directory.
        /// </summary>
        public async Task<string> MakeHeaderQuoter(int id_quoter, DbContextKernel _context, IConfiguration _config)
        {
            // The Includes load every navigation property read below. The id must match a quoter,
            // because later lines read quoter members with no null check.
            var quoter = _context.Quoter.Where(x => x.id_quoter == id_quoter)
            .Include(x => x.Branch).ThenInclude(x => x.State)
            .Include(x => x.Branch).ThenInclude(x => x.Municipality)
            .Include(x => x.Patient).Include(x=>x.User)
            .FirstOrDefault();
            HtmlDocument doc = new HtmlDocument();
            doc.Load(Path.Combine(@"Storage", "Templates", "Quoter", "Header_Quoter_Template.html"));
            // These hrefs are relative to the saved file's folder, Storage/Temp, so ../Templates
            // points into Storage/Templates.
            string urlIcon = Path.Combine(@"../Templates", "Icons", "icomoon.css");
            string urlboostrap = Path.Combine(@"../Templates", "Bootstrap", "bootstrap.css");
            HtmlNodeCollection tblHeaderIconlist = new(null);
            HtmlNodeCollection tblHeaderBootstrap = new(null);
            // XPath contains() matches substrings of the whole class attribute. A class such as
            // 'mainHeaderHeadX' would also match, and only the first match in document order is
            // used.
            var documentHeaderIcon = doc.DocumentNode.SelectSingleNode(@"//*[contains(@class, 'mainHeaderHead')]");
            tblHeaderIconlist.Add(HtmlNode.CreateNode("<link rel='stylesheet' href='" + urlIcon + "'>"));
            documentHeaderIcon.AppendChildren(tblHeaderIconlist);
            tblHeaderBootstrap.Add(HtmlNode.CreateNode("<link rel='stylesheet' href='" + urlboostrap + "'>"));
            documentHeaderIcon.AppendChildren(tblHeaderBootstrap);
            string format = "png";
            // With a null logo no img element is added and the imageLogo element stays as the
            // template has it.
            if (quoter.Branch.logo != null)
            {

                byte[] bytes = fromFileUtility.getImage(new[] { "Storage", "Images", "Branches", "Logos", quoter.Branch.logo });
                
                // An empty logo name keeps the default "png". Otherwise the text after the last
                // dot, lower-cased, becomes the MIME subtype: "Logo.PNG" gives "png" and
                // "a.b.jpeg" gives "jpeg". A name without a dot, such as "logo", is used whole.
                if (quoter.Branch.logo != "")
                {
                    var quoterImage = quoter.Branch.logo.ToLower().Split('.');
                    format = quoterImage[quoterImage.Length - 1];
                }
                HtmlNodeCollection tblLogo = new(null);
                var documentLogo = doc.DocumentNode.SelectSingleNode(@"//*[contains(@class, 'imageLogo')]");
                // If getImage returns no bytes, src is left empty rather than holding a data URI
                // with no payload.
                tblLogo.Add(HtmlNode.CreateNode("<img class='logo' style='width: 220px; height: 110px; margin-bottom: 5px;' src='"
                + (bytes.Length > 0 ? "data:image/" + WebUtility.HtmlEncode(format) + ";base64," + Convert.ToBase64String(bytes) : "") + "' />"));

                documentLogo.AppendChildren(tblLogo);
                
            }

            HtmlNodeCollection tblQuoter = new(null);
            var documentNoQuoter = doc.DocumentNode.SelectSingleNode(@"//*[contains(@class, 'numQuoter')]");
            tblQuoter.Add(HtmlNode.CreateNode("<p class='text-xs-left'>"
              + WebUtility.HtmlEncode(quoter.code) + "</p>"));
            documentNoQuoter.AppendChildren(tblQuoter);
            HtmlNodeCollection tblQuoterdate = new(null);
            var documentNoQuoterdate = doc.DocumentNode.SelectSingleNode(@"//*[contains(@class, 'dateQuoter')]");
            // "hh" and "tt" give a 12-hour clock with an AM/PM designator taken from the current
            // culture, e.g. 14:05 becomes "02:05 PM". This value is not HTML-encoded.
            tblQuoterdate.Add(HtmlNode.CreateNode("<p class='text-xs-left'>"
              + quoter.created_at.ToString("dd/MM/yyyy hh:mm tt") + "</p>"));
            documentNoQuoterdate.AppendChildren(tblQuoterdate);
            HtmlNodeCollection tbluser = new(null);
            var documentuser = doc.DocumentNode.SelectSingleNode(@"//*[contains(@class, 'userQuoter')]");
            tbluser.Add(HtmlNode.CreateNode("<p class='text-xs-left'>"
              + WebUtility.HtmlEncode(quoter.User.name + " "  + quoter.User.paternal_surname + " " + quoter.User.maternal_surname) + "</p>"));
            documentuser.AppendChildren(tbluser);
            HtmlNodeCollection tbPatient = new(null);
            var documentPatient = doc.DocumentNode.SelectSingleNode(@"//*[contains(@class, 'namePatientQuoter')]");
            // A quoter without a linked patient shows the name stored on the quoter itself.
            tbPatient.Add(HtmlNode.CreateNode("<p class='text-xs-left'>"
              + WebUtility.HtmlEncode(quoter.Patient == null ?
              quoter.name + " " + quoter.paternal_surname + " " + quoter.maternal_surname :
              quoter.Patient.name + " " + quoter.Patient.paternal_surname + " " + quoter.Patient.maternal_surname) + "</p>"));
            documentPatient.AppendChildren(tbPatient);
            HtmlNodeCollection tblBranchCode = new(null);
            var documentBranchCode = doc.DocumentNode.SelectSingleNode(@"//*[contains(@class, 'branchName')]");
            // The same 'branchName' element also receives the phone paragraph at the end, so it
            // holds the heading followed by the phone line.
            tblBranchCode.Add(HtmlNode.CreateNode("<h3 style='font-weight: 700; color: #b3b3b3;'>SUCURSAL " + WebUtility.HtmlEncode(quoter.Branch.code) + "</h3>"));
            documentBranchCode.AppendChildren(tblBranchCode);
            HtmlNodeCollection tblBranch = new(null);
            var documentBranchName = doc.DocumentNode.SelectSingleNode(@"//*[contains(@class, 'nameBranch')]");
            tblBranch.Add(HtmlNode.CreateNode("<p class='font_s11 text-xs-right'><b>" + WebUtility.HtmlEncode(quoter.Branch.name.ToUpper()) + "</b></p>"));
            documentBranchName.AppendChildren(tblBranch);
            HtmlNodeCollection tblBranchAddress = new(null);
            var documentBranchAddress = doc.DocumentNode.SelectSingleNode(@"//*[contains(@class, 'addressBranch')]");
            // Produces text like "Main St 10 ,Centro , CP: 12345", with the spaces and commas
            // exactly as concatenated here.
            tblBranchAddress.Add(HtmlNode.CreateNode("<p class='font_s11 text-xs-right'>"
              + WebUtility.HtmlEncode(quoter.Branch.address + " ," + quoter.Branch.colony + " , CP: "
              + quoter.Branch.cp.ToString()) + "</p>"));
            documentBranchAddress.AppendChildren(tblBranchAddress);
            HtmlNodeCollection tblBranchState = new(null);
            var documentBranchState = doc.DocumentNode.SelectSingleNode(@"//*[contains(@class, 'StateBranch')]");
            tblBranchState.Add(HtmlNode.CreateNode("<p class='font_s11 text-xs-right'>"
              + WebUtility.HtmlEncode(quoter.Branch.Municipality.name + " ,"
              + quoter.Branch.State.name) + "</p>"));
            documentBranchState.AppendChildren(tblBranchState);
            HtmlNodeCollection tblBranchPhone = new(null);
            // This selects the same element as the branch code heading, so the phone paragraph is
            // appended after that heading.
            var documentPhoneBranch = doc.DocumentNode.SelectSingleNode(@"//*[contains(@class, 'branchName')]");
            tblBranchPhone.Add(HtmlNode.CreateNode("<p class='font_s11 text-xs-right'>"
              + "TEL: " + WebUtility.HtmlEncode(quoter.Branch.number_phone) + "</p>"));
            documentPhoneBranch.AppendChildren(tblBranchPhone);


            // "N" formats the Guid as 32 hex digits without hyphens, keeping the name free of
            // separators.
            string fileName = "cotizacion_header_" + Guid.NewGuid().ToString("N");
            // Writes to Storage/Temp/cotizacion_header_<id>.html relative to the working directory. The
            // name is unique per call, so concurrent calls do not overwrite each other's header file.
            var htmlPath = Path.Combine(new[] { "Storage", "Temp" }.ToList().Append(fileName + ".html").ToArray());
            doc.Save(htmlPath);

            // The caller gets only the name; adding the folder and the ".html" extension rebuilds
            // the path saved above.
            return fileName;
        }
    }
}
