/*
 * Turns a workbook path into a WorkbookInfo. Read chooses by extension: .twbx is opened as a zip
 * and its first .twb entry is parsed, and anything else is parsed directly as XML. ParseXml takes
 * the version from source-build, falling back to version, on the root; it collects worksheet,
 * dashboard and story names, and the data source names, taking caption before name and keeping
 * only those directly under a datasources element, while dropping names that start with
 * "Parameters" and duplicates. Unreadable XML and bad thumbnails leave defaults, while errors
 * opening the file or archive reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace TableauPreviewHandler
{
    /// <summary>Reads Tableau workbook metadata and embedded thumbnail.</summary>
    internal static class TableauWorkbookReader
    {
        public static WorkbookInfo Read(string filePath)
        {
            // Any other extension, or none, takes the plain XML path.
            string ext = Path.GetExtension(filePath).ToLowerInvariant();
            return ext == ".twbx" ? ReadTwbx(filePath) : ReadTwb(filePath);
        }

        // ── .twb: XML file on disk ────────────────────────────────────
        private static WorkbookInfo ReadTwb(string filePath)
        {
            using (var fs = File.OpenRead(filePath))
                return ParseXml(fs, Path.GetFileNameWithoutExtension(filePath));
        }

        // ── .twbx: ZIP containing a .twb ─────────────────────────────
        private static WorkbookInfo ReadTwbx(string filePath)
        {
            using (var zip = ZipFile.OpenRead(filePath))
            {
                // Takes the first entry in archive order whose extension is .twb in any letter
                // case; if there is none, only the name is returned.
                var twb = zip.Entries.FirstOrDefault(e =>
                    string.Equals(Path.GetExtension(e.FullName), ".twb",
                                  StringComparison.OrdinalIgnoreCase));
                if (twb == null)
                    return new WorkbookInfo { WorkbookName = Path.GetFileNameWithoutExtension(filePath) };

                using (var stream = twb.Open())
                    return ParseXml(stream, Path.GetFileNameWithoutExtension(filePath));
            }
        }

        // ── Parse Tableau XML (workbook root element) ─────────────────
        private static WorkbookInfo ParseXml(Stream stream, string fallbackName)
        {
            var info = new WorkbookInfo { WorkbookName = fallbackName };

            XDocument doc;
            // Malformed XML returns the name-only result instead of throwing.
            try { doc = XDocument.Load(stream); }
            catch { return info; }

            var root = doc.Root;
            // An empty document still returns the fallback name with empty lists.
            if (root == null) return info;

            // Tableau version — look on the <workbook> element
            info.TableauVersion = root.Attribute("source-build")?.Value
                                ?? root.Attribute("version")?.Value;

            // Sheets
            info.Sheets = GetNames(root, "worksheet");

            // Dashboards
            info.Dashboards = GetNames(root, "dashboard");

            // Stories
            info.Stories = GetNames(root, "story");

            // Data sources (exclude Parameters internal datasource)
            info.DataSources = root.Descendants("datasource")
                .Where(d => d.Parent?.Name.LocalName == "datasources")
                .Select(d => d.Attribute("caption")?.Value ?? d.Attribute("name")?.Value)
                .Where(n => !string.IsNullOrWhiteSpace(n) &&
                            !n.StartsWith("Parameters", StringComparison.OrdinalIgnoreCase))
                .Distinct()
                .ToList();

            // Embedded thumbnail — stored as Base64 inside <thumbnail>
            var thumbEl = root.Descendants("thumbnail").FirstOrDefault();
            // Only the first thumbnail element anywhere in the document is used.
            if (thumbEl != null)
            {
                try
                {
                    // Surrounding whitespace is trimmed before decoding; bad Base64 or bytes that
                    // are not an image leave Thumbnail null, so the control draws its placeholder.
                    byte[] bytes = Convert.FromBase64String(thumbEl.Value.Trim());
                    info.Thumbnail = Image.FromStream(new MemoryStream(bytes));
                }
                catch { /* leave null — placeholder shown */ }
            }

            return info;
        }

        /// <summary>
        /// Matches elements at any depth and drops blank names, but keeps duplicates, unlike the
        /// data source list.
        /// </summary>
        private static List<string> GetNames(XElement root, string elementName)
            => root.Descendants(elementName)
                   .Select(e => e.Attribute("name")?.Value)
                   .Where(n => !string.IsNullOrWhiteSpace(n))
                   .ToList();
    }
}
