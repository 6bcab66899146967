/*
 * Drives TableauPreviewHandler through its two interfaces in the order the preview host uses:
 * Initialize with the file, SetWindow with a form's handle and client rectangle, then DoPreview.
 * The control that DoPreview adds to the form is then drawn into a bitmap, and the tests check
 * single pixels: the header colour, the thumbnail colour, or whether two previews draw the header
 * area alike.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SharpShell.SharpPreviewHandler;
using Xunit;

namespace TableauPreviewHandler.Tests
{
    public class TableauPreviewHandlerTests
    {
        /// <summary>
        /// The colour expected in the header near the top-left corner.
        /// </summary>
        private static readonly Color HeaderBlue = Color.FromArgb(31, 119, 180);

        [Fact]
        public void PreviewsTwb() => AssertShowsHeaderAndThumbnail(Workbooks.Write("Preview.twb", Workbooks.Full()));

        [Fact]
        public void PreviewsTwbx() =>
            AssertShowsHeaderAndThumbnail(Workbooks.WriteTwbx("Preview.twbx", "Preview.twb", Workbooks.Full()));

        [Fact]
        public void UnreadableWorkbookShowsItsFileName()
        {
            // Same base name, two extensions: the .twbx cannot be opened as an archive, so its
            // preview can only show the file name, which must match the readable workbook's
            // heading.
            using (var readable = Preview(Workbooks.Write("Named.twb", Workbooks.Full())))
            using (var unreadable = Preview(Workbooks.Write("Named.twbx", "not a zip archive")))
            {
                // The header bands, which hold the name, are drawn alike.
                for (int y = 0; y < 52; y++)
                    for (int x = 0; x < readable.Width; x++)
                        Assert.Equal(readable.GetPixel(x, y), unreadable.GetPixel(x, y));
            }
        }

        private static void AssertShowsHeaderAndThumbnail(string path)
        {
            using (var bitmap = Preview(path))
            {
                // Pixel (2, 2) lies inside the header.
                Assert.Equal(HeaderBlue.ToArgb(), bitmap.GetPixel(2, 2).ToArgb());
                // The thumbnail is centred below the 64 px header.
                Assert.Equal(Workbooks.ThumbnailColour.ToArgb(), bitmap.GetPixel(bitmap.Width / 2, 120).ToArgb());
            }
        }

        /// <summary>Drives the handler as the preview host does and draws the control it shows.</summary>
        private static Bitmap Preview(string path)
        {
            // The handler's base class gives the control the form's ClientRectangle as its bounds,
            // so the bitmap comes out 400 by 600.
            using (var form = new Form { ClientSize = new Size(400, 600) })
            {
                // Reading form.Handle below creates the window handle that the base class later
                // resolves with Control.FromHandle.
                var handler = new TableauPreviewHandler();
                ((IInitializeWithFile)handler).Initialize(path, 0);
                ((IPreviewHandler)handler).SetWindow(form.Handle, form.ClientRectangle);
                ((IPreviewHandler)handler).DoPreview();

                // Single throws unless DoPreview added exactly one such control.
                var control = form.Controls.OfType<TableauPreviewHandlerControl>().Single();
                var bitmap = new Bitmap(control.Width, control.Height);
                // DrawToBitmap renders the control without showing the form; the caller disposes
                // the returned bitmap.
                control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
                return bitmap;
            }
        }
    }
}
