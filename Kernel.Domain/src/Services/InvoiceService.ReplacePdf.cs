/*
 * Saves a base64-encoded PDF as a new file under Storage/Invoices and returns that file name in
 * place of the data. The path is relative, so it resolves against the process working directory.
 * Empty input, or input containing "result-", is returned unchanged.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Kernel.Data;
using Kernel.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;
using Kernel.Domain.Utilities;
using Kernel.Domain.DTO;
using Kernel.Domain.DTO.Configuration.Invoices;

namespace Kernel.Domain.Services
{
    public partial class InvoiceService : IInvoicesService
    {
        private async Task<string> replacePdf(string base64)
        {

            if (base64 != "")
            {
                if (!base64.Contains("result-"))//Si el base64 no contiene la aperura del objeto
                {

                    List<string> directories = new List<string> { "Storage", "Invoices" };

                    // Ticks count 100 ns units, so dividing by 10000 gives milliseconds. For
                    // example, 638000000000000000 ticks gives "63800000000000.pdf". Two calls in
                    // the same millisecond produce the same name, and FileMode.CreateNew then
                    // throws because the file exists.
                    var fileName = ((DateTime.Now.Ticks / 10000)).ToString() + ".pdf";
                    // Input that is not valid base64 throws a FormatException here, before any
                    // file is created.
                    var pdfBytes = Convert.FromBase64String(base64);
                    base64 = fileName;

                    var publicoDir = directories.ToList();
                    publicoDir.Add(fileName);
                    var outputPath = Path.Combine(publicoDir.ToArray());

                    using (var imageFile = new FileStream(outputPath, FileMode.CreateNew))
                    {
                        var writer = new BinaryWriter(imageFile);
                        writer.Write(pdfBytes, 0, pdfBytes.Length);
                        writer.Close();
                    }
                }
            }
            return base64;




        }
        //End Function
    }

    /// <summary>
    /// It has no members. Its three type parameters keep it distinct from the one-parameter
    /// List&lt;T&gt; used above.
    /// </summary>
    internal class List<T1, T2, T3>
    {
    }
}
