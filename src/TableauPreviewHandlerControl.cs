/*
 * Draws a read-only summary of a workbook. LoadWorkbook fills _info from the reader, or with a
 * name-only fallback, and asks for a repaint; OnPaint then lays out from top to bottom a coloured
 * title band, the thumbnail or a placeholder, a divider, the version and four name lists. Each
 * Draw step takes a running y, most by ref, and advances it, so the steps must run in this order.
 * Nothing is painted before LoadWorkbook runs, every resize repaints so the layout reflows, and
 * lists stop drawing once y nears the bottom edge.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using SharpShell.SharpPreviewHandler;

namespace TableauPreviewHandler
{
    public class TableauPreviewHandlerControl : PreviewHandlerControl
    {
        /// <summary>
        /// Null until LoadWorkbook runs; OnPaint draws nothing while it is null.
        /// </summary>
        private WorkbookInfo _info;

        // ── Colours / fonts ───────────────────────────────────────────
        private static readonly Color PanelBack   = Color.FromArgb(248, 249, 250);
        private static readonly Color AccentBlue  = Color.FromArgb( 31, 119, 180);
        private static readonly Color TextDark    = Color.FromArgb( 33,  33,  33);
        private static readonly Color TextMuted   = Color.FromArgb(110, 110, 110);
        /// <summary>
        /// Used for the thumbnail or placeholder border and for the divider line.
        /// </summary>
        private static readonly Color BorderGray  = Color.FromArgb(210, 212, 215);

        public TableauPreviewHandlerControl()
        {
            // The whole surface is repainted on every resize, so painting into a buffer keeps the
            // panel from flickering.
            DoubleBuffered = true;
            SetStyle(ControlStyles.AllPaintingInWmPaint |
                     ControlStyles.OptimizedDoubleBuffer, true);
        }

        // ─────────────────────────────────────────────────────────────
        #region Data loading
        // ─────────────────────────────────────────────────────────────

        public void LoadWorkbook(string filePath)
        {
            // Set before reading, so the fallback case paints on the same background.
            BackColor = PanelBack;
            try
            {
                _info = TableauWorkbookReader.Read(filePath);
            }
            catch
            {
                // Any reader exception, such as a missing file or a bad archive, leaves only the
                // name: C:\a\Sales.twbx gives "Sales", and a null path gives "Unknown".
                _info = new WorkbookInfo { WorkbookName = Path.GetFileNameWithoutExtension(filePath ?? "Unknown") };
            }
            Invalidate();
        }

        #endregion

        // ─────────────────────────────────────────────────────────────
        #region Rendering
        // ─────────────────────────────────────────────────────────────

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Band width, thumbnail height and where lists are cut off all depend on ClientSize,
            // so a new size needs a full repaint.
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_info == null) return;

            var g = e.Graphics;
            g.SmoothingMode    = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            int pad = 16;
            // Clamped so narrow panels never get a negative width: a width of 20 gives 20 - 32 =
            // -12, which becomes 1.
            int contentW = Math.Max(1, ClientSize.Width - pad * 2);
            int y = 0;

            DrawHeader(g, pad, ref y, contentW);
            DrawThumbnail(g, pad, ref y, contentW);
            // The divider takes y by value, so the 14-pixel gap below it is added here.
            DrawDivider(g, pad, y, contentW);
            y += 14;
            DrawMetadata(g, pad, ref y, contentW);
        }

        private void DrawHeader(Graphics g, int pad, ref int y, int w)
        {
            // The band spans the full client width and is 52 pixels tall; the title is kept to the
            // padded width, centred vertically and cut with an ellipsis.
            using (var bg = new SolidBrush(AccentBlue))
                g.FillRectangle(bg, 0, 0, ClientSize.Width, 52);

            using (var f = new Font("Segoe UI", 12f, FontStyle.Bold))
            using (var b = new SolidBrush(Color.White))
            using (var sf = new StringFormat { Trimming = StringTrimming.EllipsisCharacter,
                                               LineAlignment = StringAlignment.Center })
            g.DrawString(_info.WorkbookName, f, b, new RectangleF(pad, 0, w, 52), sf);
            // Set outright, not advanced, leaving a 12-pixel gap under the band.
            y = 64;
        }

        private void DrawThumbnail(Graphics g, int pad, ref int y, int w)
        {
            const int MinThumbnailH = 80;
            const int MaxThumbnailH = 220;
            // A third of the height, held between 80 and 220: a height of 300 gives 100, 150 gives
            // 80, and 900 gives 220.
            int avail = Math.Max(MinThumbnailH, Math.Min(MaxThumbnailH, ClientSize.Height / 3));

            if (_info.Thumbnail != null)
            {
                // The image is scaled to the available height and then shrunk to fit the width if
                // needed: a 400x200 image with avail 100 becomes 200x100, and with w = 150 becomes
                // 150x75.
                float aspect  = (float)_info.Thumbnail.Width / _info.Thumbnail.Height;
                int   thumbH  = avail;
                int   thumbW  = (int)(thumbH * aspect);
                if (thumbW > w) { thumbW = w; thumbH = (int)(thumbW / aspect); }

                // Centred within the padded content area.
                int tx = pad + (w - thumbW) / 2;
                var destRect = new Rectangle(tx, y, thumbW, thumbH);

                g.DrawImage(_info.Thumbnail, destRect);
                using (var pen = new Pen(BorderGray)) g.DrawRectangle(pen, destRect);
                y += thumbH + 14;
            }
            else
            {
                // Placeholder box
                int phH = 90, phW = 150;
                // A fixed 150x90 box centred the same way as a thumbnail.
                var phRect = new Rectangle(pad + (w - phW) / 2, y, phW, phH);
                using (var bg = new SolidBrush(Color.FromArgb(228, 231, 235)))
                    g.FillRectangle(bg, phRect);
                using (var pen = new Pen(BorderGray))
                    g.DrawRectangle(pen, phRect);
                using (var f = new Font("Segoe UI", 8.5f))
                using (var b = new SolidBrush(TextMuted))
                using (var sf = new StringFormat { Alignment = StringAlignment.Center,
                                                   LineAlignment = StringAlignment.Center })
                    g.DrawString("No thumbnail embedded", f, b, phRect, sf);
                // Both branches leave the same 14-pixel gap before the divider.
                y += phH + 14;
            }
        }

        private void DrawDivider(Graphics g, int pad, int y, int w)
        {
            using (var pen = new Pen(BorderGray))
                g.DrawLine(pen, pad, y, pad + w, y);
        }

        private void DrawMetadata(Graphics g, int pad, ref int y, int w)
        {
            // Version
            if (!string.IsNullOrEmpty(_info.TableauVersion))
            {
                // The version row appears only when the reader found one.
                DrawKeyValue(g, "Tableau Version", _info.TableauVersion, pad, ref y, w);
                y += 4;
            }

            // Sections are drawn in this fixed order, and each one skips itself when it is empty
            // or too near the bottom.
            DrawSection(g, "DATA SOURCES", _info.DataSources, pad, ref y, w);
            DrawSection(g, "STORIES",      _info.Stories,      pad, ref y, w);
            DrawSection(g, "DASHBOARDS",   _info.Dashboards,   pad, ref y, w);
            DrawSection(g, "SHEETS",       _info.Sheets,       pad, ref y, w);
        }

        private void DrawKeyValue(Graphics g, string label, string value, int x, ref int y, int w)
        {
            using (var labelF  = new Font("Segoe UI", 8.5f, FontStyle.Bold))
            using (var valueF  = new Font("Segoe UI", 8.5f))
            using (var labelB  = new SolidBrush(TextMuted))
            using (var valueB  = new SolidBrush(TextDark))
            {
                // The width is measured with two trailing spaces but drawn with one, so the value
                // starts a space's width past the label.
                float labelW = g.MeasureString(label + ":  ", labelF).Width;
                g.DrawString(label + ": ", labelF, labelB, x, y);
                g.DrawString(value, valueF, valueB, x + labelW, y);
                // Every key/value row takes a fixed 20 pixels.
                y += 20;
            }
        }

        /// <summary>Draws a small-caps section header followed by bullet items.</summary>
        private void DrawSection(Graphics g, string header, List<string> items, int x, ref int y, int w)
        {
            if (items == null || items.Count == 0) return;
            // No header is started within 24 pixels of the bottom, so a header never appears
            // without room for an item.
            if (y > ClientSize.Height - 24) return;

            y += 8;
            using (var hf = new Font("Segoe UI", 7.5f, FontStyle.Bold))
            using (var hb = new SolidBrush(TextMuted))
                g.DrawString(header, hf, hb, x, y);
            y += 16;

            using (var itemF = new Font("Segoe UI", 9f))
            using (var itemB = new SolidBrush(TextDark))
            using (var itemFmt = new StringFormat { Trimming = StringTrimming.EllipsisCharacter })
            {
                foreach (var item in items)
                {
                    // Items stop within 20 pixels of the bottom; each one is indented 4 pixels,
                    // kept to an 18-pixel row and cut with an ellipsis.
                    if (y > ClientSize.Height - 20) break;
                    g.DrawString("•  " + item, itemF, itemB, new RectangleF(x + 4, y, w - 4, 18), itemFmt);
                    y += 18;
                }
            }
        }

        #endregion
    }
}
