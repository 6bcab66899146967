/*
 * Carries what the reader found to the control; the name default and empty lists let a partly
 * filled instance still paint, while TableauVersion and Thumbnail stay null when absent.
 */
using System.Collections.Generic;
using System.Drawing;

namespace TableauPreviewHandler
{
    /// <summary>Data model holding everything we read from the workbook.</summary>
    internal class WorkbookInfo
    {
        public string WorkbookName { get; set; } = "Unknown Workbook";
        public string TableauVersion { get; set; }
        public Image Thumbnail { get; set; }

        public List<string> Sheets { get; set; } = new List<string>();
        public List<string> Dashboards { get; set; } = new List<string>();
        public List<string> Stories { get; set; } = new List<string>();
        public List<string> DataSources { get; set; } = new List<string>();
    }
}
