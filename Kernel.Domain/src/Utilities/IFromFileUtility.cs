/*
 * Stores uploaded files, image objects and base64 images under a folder built from the route
 * segments, and reads stored files back as bytes. Every saved name is the given default name
 * followed by the current time in milliseconds and an extension, and the methods return that name
 * rather than a full path. Callers then pass the same route plus that name to getImage to read the
 * file back.
 */
using Kernel.Domain.Exceptions;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Kernel.Domain.Utilities
{
  public class IFromFileUtility
  {
    /// <summary>
    /// Returns "" and writes nothing for a null or empty upload. The extension is the text after
    /// the last dot of the lowercased name, so "Photo.JPG" yields "jpg", and it must appear exactly
    /// in extensions. A name with no dot, such as "photo", throws KernelConflictException.
    /// </summary>
    public string loadImage(IFormFile image, string defaultName, string[] route, string[] extensions)
    {
      string fileName = "";
      if (image != null && image.Length > 0)
      {
        string[] partsImage = image.FileName.ToLower().Split(".");
        if (partsImage.Length < 2)
          throw new KernelConflictException();
        string ext = partsImage[partsImage.Length - 1];
        if (!extensions.Where(e => e == ext).Any())
          throw new KernelConflictException();
        // The stamp is DateTime.Now ticks divided by ticks per millisecond. Two saves with the
        // same default name in the same millisecond get the same name, and FileMode.Create below
        // then overwrites the first file.
        fileName = defaultName + (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond).ToString() + "." + ext;
        List<string> pack = route.ToList();
        pack.Add(fileName);
        var filepath = Path.Combine(pack.ToArray());
        using (var stream = new FileStream(filepath, FileMode.Create))
        {
          image.CopyTo(stream);
          stream.Flush();
          stream.Close();
        }
      }
      return fileName;
    }

    /// <summary>
    /// The name's extension comes from ImageFormat.Png's ToString, not a literal, and the image is
    /// always saved as PNG whatever its source format.
    /// </summary>
    public string loadImageTwo(Image image, string defaultName, string[] route, string[] extensions)
    {
      string fileName = "";
      if (image != null)
      {
        fileName = defaultName + (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond).ToString() + "." + (ImageFormat.Png)?.ToString();
        List<string> pack = route.ToList();
        pack.Add(fileName);
        var filepath = Path.Combine(pack.ToArray());
        image.Save(filepath, ImageFormat.Png);
      }
      return fileName;
    }

    /// <summary>
    /// Returns an empty array, not null, when the combined path does not exist.
    /// </summary>
    public byte[] getImage(params string[] route)
    {
      byte[] bytes;
      string filename = Path.Combine(route);
      if (File.Exists(filename))
      {
        StreamReader fileStream = new StreamReader(filename);
        BinaryReader reader = new BinaryReader(fileStream.BaseStream);
        bytes = reader.ReadBytes(Convert.ToInt32(reader.BaseStream.Length));
        reader.Close();
        fileStream.Close();
        return bytes;
      }
      return new byte[0];
    }

    public string Base64ToImage(string base64, string defaultName, string[] route)
    {
      // Only the text after the last comma is decoded.
      byte[] bytes = Convert.FromBase64String(base64.Split(",").Last());
      using (MemoryStream ms = new MemoryStream(bytes, 0, bytes.Length))
      {
        Image image = Image.FromStream(ms, true);
        // Always saved as PNG, whatever format the decoded bytes had.
        string fileName = defaultName + (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond).ToString() + ".png";
        List<string> pack = route.ToList();
        pack.Add(fileName);
        var filepath = Path.Combine(pack.ToArray());
        image.Save(filepath, ImageFormat.Png);
        return fileName;
      }
    }

    public string loadPdf(IFormFile filePdf, string defaultName, string[] route)
    {
      string fileName = "";
      if (filePdf != null && filePdf.Length > 0)
      {
        byte[] byteArray = null;
        using (var ms = new MemoryStream())
        {
          filePdf.CopyTo(ms);
          byteArray = ms.ToArray();
        }
        // Unlike the image methods, a hyphen separates the default name from the stamp.
        fileName = defaultName + "-" + (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond).ToString() + ".pdf";
        List<string> pack = route.ToList();
        pack.Add(fileName);
        var filepath = Path.Combine(pack.ToArray());
        // CreateNew throws an IOException if a file with this name already exists, for example
        // from a second upload in the same millisecond.
        using (var stream = new FileStream(filepath, FileMode.CreateNew))
        {
          BinaryWriter writer = new BinaryWriter(stream);
          writer.Write(byteArray, 0, byteArray.Length);
          writer.Close();
        }
      }
      return fileName;
    }
  }
}
