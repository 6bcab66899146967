/*
 * Writes test workbooks into one temporary folder, created once per process under a name with a
 * fresh GUID so that separate runs do not share files. Full builds the workbook XML, and the
 * thumbnail it embeds is a one-colour PNG encoded as Base64. Write saves text as-is; WriteTwbx
 * stores it as the single entry of a zip archive. A second file with the same name overwrites the
 * first.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;

namespace TableauPreviewHandler.Tests
{
    /// <summary>Writes small workbooks to a temporary folder.</summary>
    internal static class Workbooks
    {
        /// <summary>
        /// Full's thumbnail is filled with this colour, and the tests compare pixels against it.
        /// </summary>
        public static readonly Color ThumbnailColour = Color.FromArgb(200, 30, 40);

        /// <summary>
        /// Created on first use of the class; every file written in this run goes here.
        /// </summary>
        private static readonly string Folder =
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "twb-tests-" + Guid.NewGuid())).FullName;

        /// <summary>A workbook with every part the reader looks for; the thumbnail is one colour.</summary>
        public static string Full(string thumbnail = null) => $@"<?xml version='1.0' encoding='utf-8' ?>
<workbook source-build='2023.1.0 (20231.23.0310.1045)' version='18.1'>
  <datasources>
    <datasource caption='Parameters' name='Parameters' />
    <datasource caption='Orders' name='federated.1' />
    <datasource name='federated.2' />
  </datasources>
  <worksheets>
    <worksheet name='Sales'>
      <datasource caption='Stray' name='federated.3' />
      <view><datasources><datasource caption='Orders' name='federated.1' /></datasources></view>
    </worksheet>
    <worksheet name='Profit' />
  </worksheets>
  <dashboards><dashboard name='Overview' /></dashboards>
  <stories><story name='Review' /></stories>
  <thumbnails><thumbnail name='Overview'>{thumbnail ?? ThumbnailBase64()}</thumbnail></thumbnails>
</workbook>";

        /// <summary>
        /// Returns the full path for the reader or handler to open.
        /// </summary>
        public static string Write(string fileName, string content)
        {
            string path = Path.Combine(Folder, fileName);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// The entry name may include folders; the archive holds only that entry.
        /// </summary>
        public static string WriteTwbx(string fileName, string entryName, string content)
        {
            string path = Path.Combine(Folder, fileName);
            // The writer is disposed first, flushing the content into the entry; disposing the
            // archive then finishes the zip and closes the file.
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry(entryName).Open()))
                writer.Write(content);
            return path;
        }

        private static string ThumbnailBase64()
        {
            // 40 by 20 pixels, cleared to ThumbnailColour.
            using (var bitmap = new Bitmap(40, 20))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(ThumbnailColour);
                // The PNG bytes are Base64-encoded, the form the reader decodes from the thumbnail
                // element.
                bitmap.Save(stream, ImageFormat.Png);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
