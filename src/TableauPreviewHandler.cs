/*
 * COM-visible preview handler, under the CLSID the installer registers, whose DoPreview builds a
 * control, loads the selected file and returns it for display.
 */
using System;
using System.Runtime.InteropServices;
using SharpShell.Attributes;
using SharpShell.SharpPreviewHandler;

namespace TableauPreviewHandler
{
    /// <summary>
    /// Preview handler COM class that SharpShell hosts.
    /// </summary>
    [ComVisible(true)]
    [Guid("8F3A1B2C-4D5E-6F7A-8B9C-0D1E2F3A4B5C")]
    [DisplayName("Tableau Workbook Preview Handler")]
    [PreviewHandler]
    public class TableauPreviewHandler : SharpShell.SharpPreviewHandler.SharpPreviewHandler
    {
        protected override PreviewHandlerControl DoPreview()
        {
            var control = new TableauPreviewHandlerControl();
            // Reader failures are caught inside LoadWorkbook, so none escape here.
            control.LoadWorkbook(SelectedFilePath);
            return control;
        }
    }
}
