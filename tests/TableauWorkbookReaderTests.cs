/*
 * Runs TableauWorkbookReader.Read on files that Workbooks writes and checks each field of the
 * result: the name, taken from the file name without its extension, the version, data sources,
 * sheets, dashboards, stories and thumbnail. It also covers a .twbx archive, an archive with no
 * .twb entry, malformed XML and a thumbnail that is not Base64; the last three must still give the
 * name.
 */
using System.Drawing;
using Xunit;

namespace TableauPreviewHandler.Tests
{
    public class TableauWorkbookReaderTests
    {
        [Fact]
        public void ReadsEveryPartOfATwb()
        {
            // Full() lists three data sources under datasources, plus one under a worksheet and
            // one inside a view, yet only two are expected.
            var info = TableauWorkbookReader.Read(Workbooks.Write("Book.twb", Workbooks.Full()));

            Assert.Equal("Book", info.WorkbookName);
            // Taken from source-build, ahead of version='18.1'.
            Assert.Equal("2023.1.0 (20231.23.0310.1045)", info.TableauVersion);
            // Caption before name, only inside <datasources>, no Parameters, no repeats.
            Assert.Equal(new[] { "Orders", "federated.2" }, info.DataSources);
            Assert.Equal(new[] { "Sales", "Profit" }, info.Sheets);
            Assert.Equal(new[] { "Overview" }, info.Dashboards);
            Assert.Equal(new[] { "Review" }, info.Stories);
            // Pixel (5, 5) lies inside the 40 by 20 one-colour image.
            Assert.Equal(Workbooks.ThumbnailColour.ToArgb(), ((Bitmap)info.Thumbnail).GetPixel(5, 5).ToArgb());
        }

        [Fact]
        public void ReadsTheFirstTwbInsideATwbxUnderTheArchiveName()
        {
            // Upper-case extensions and an entry in a subfolder: the test requires that both still
            // count as a .twb entry.
            var path = Workbooks.WriteTwbx("Packaged.TWBX", "Data/Inner.TWB",
                "<workbook version='18.1'><worksheets><worksheet name='Only' /></worksheets></workbook>");

            var info = TableauWorkbookReader.Read(path);

            // The name comes from the archive, not from the inner Inner.TWB.
            Assert.Equal("Packaged", info.WorkbookName);
            // With no source-build the version attribute is shown.
            Assert.Equal("18.1", info.TableauVersion);
            Assert.Equal(new[] { "Only" }, info.Sheets);
        }

        [Fact]
        public void TwbxWithoutTwbAndMalformedXmlGiveOnlyTheName()
        {
            // The archive's only entry is readme.txt.
            var noTwb = TableauWorkbookReader.Read(Workbooks.WriteTwbx("NoTwb.twbx", "readme.txt", "<workbook />"));
            var malformed = TableauWorkbookReader.Read(Workbooks.Write("Malformed.twb", "<workbook><worksheets>"));

            // Both cases fall back to the file name alone, with no version and no sheets.
            foreach (var (info, name) in new[] { (noTwb, "NoTwb"), (malformed, "Malformed") })
            {
                Assert.Equal(name, info.WorkbookName);
                Assert.Null(info.TableauVersion);
                Assert.Empty(info.Sheets);
            }
        }

        [Fact]
        public void ThumbnailThatIsNotBase64IsLeftOut()
        {
            // The text passed in replaces the generated Base64 PNG inside the thumbnail element.
            var info = TableauWorkbookReader.Read(Workbooks.Write("BadThumb.twb", Workbooks.Full("not base64!")));

            Assert.Null(info.Thumbnail);
            // A bad thumbnail does not stop the rest of the workbook being read.
            Assert.Equal(new[] { "Sales", "Profit" }, info.Sheets);
        }
    }
}
