/*
 * Displays a file as a hex dump of 32 rows of 16 bytes, with a column of printable characters and
 * a status line that describes the byte under the mouse. Scrolling and key handling change only
 * adresseBase and set bytes to null. The next paint sees the empty buffer and calls
 * ChargerFichier, which reads the 512-byte window, and Dessiner then draws it. Opening a file by
 * dialog or drop also disposes and nulls the stream, so the load reopens it, detects the encoding
 * again and resizes the scroll bar. A failed load leaves bytes null, and the paint then shows the
 * welcome screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace VoirHexa
{
    public partial class Form1 : Form
    {
        Font policeTitre = new Font("Consolas", 20.0f);
        Font policeProp = new Font("Arial", 15.0f);
        Font policeFixe = new Font("Consolas", 12.0f);
        /// <summary>
        /// Offset of the first byte shown. It need not be a multiple of 16, because loading and
        /// drawing round it down to a row start: 100 shows from 96.
        /// </summary>
        int adresseBase = 0;
        /// <summary>
        /// Current window of at most 512 bytes. Null means the next paint must reload it, or that
        /// loading failed.
        /// </summary>
        byte[] bytes;
        /// <summary>
        /// Stays open between paints, so each scroll only seeks and reads. Null means the next load
        /// reopens Program.NomFic.
        /// </summary>
        FileStream f;
        bool enUTF8 = false; // else, latin-1

        public Form1()
        {
            InitializeComponent();
            // Without this the form never receives the DragOver and DragDrop events.
            AllowDrop = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Navigation handlers clear the buffer and call Refresh, so loading happens here, just
            // before drawing.
            if (bytes == null)
            {
                ChargerFichier();
            }
            // Separates the grid, which ends near y 517, from the status line drawn around y 530.
            e.Graphics.DrawLine(Pens.Gray, 0, 526, ClientSize.Width, 526);
            if (bytes == null)
            {
                e.Graphics.DrawString("View Hexa, by Jean Tremblay © 2011-2013", policeTitre, Brushes.Blue, 5, 5);
                e.Graphics.DrawString("Free software from http://www.jeantremblay.example", policeProp, Brushes.Gray, 5, 35);
                e.Graphics.DrawString("No file loaded (or file cannot be read).", policeProp, Brushes.Red, 5, 85);
                e.Graphics.DrawString("Drag & drop, or double-click to open a file...", policeProp, Brushes.Gray, 5, 530);
                Text = "View Hexa";
                e.Graphics.DrawLine(Pens.Gray, 0, 62, ClientSize.Width, 62);
                // Hidden while no file is loaded; ChargerFichier shows it again for files over 512
                // bytes.
                scroll.Visible = false;
            }
            else
                Dessiner(e.Graphics);
            base.OnPaint(e);
        }

        /// <summary>
        /// Short names for bytes 0 to 31, indexed directly by the byte value in UTF8De and
        /// ISO8859De.
        /// </summary>
        static string[] contrôles = new string[]
        {
  "NUL", "SOH", "STX", "ETX", "EOT", "ENQ", "ACK", "BEL", "BS", "HT", "NL", "VT", "FF", "CR", "SO", "SI",
  "DLE", "DC1", "DC2", "DC3", "DC4", "NAK", "SYN", "ETB", "CAN", "EM", "SUB", "ESC", "FS", "GS", "RS", "US"
        };

        /// <summary>
        /// Draws two passes over the same 32 by 16 cells: hex at x 108 plus 26 per column,
        /// characters at x 550 plus 12 per column, and both at y 5 plus 16 per row. When the buffer
        /// is shorter than 512 bytes, the first index past its end throws and the empty catch ends
        /// that pass. The finally still runs the character pass, which stops the same way.
        /// </summary>
        void Dessiner(Graphics g)
        {
            try
            {
                int i = 0;
                for (int y = 0; y != 32; ++y)
                {
                    // Rows wholly past the buffer get no address; a partly filled row still gets
                    // one.
                    if (y * 16 < bytes.Length) // sinon, ne pas mettre d'adresse
                        g.DrawString(string.Format("{0:X8}", adresseBase/16*16 + i), policeFixe, Brushes.Blue, 6, 5 + y * 16);

                    // Running row offset added to the rounded base: with base 100, row 2 shows
                    // 00000080 (96 + 32).
                    i += 16;
                    for (int x = 0; x != 16; ++x)
                    {
                        g.DrawString(string.Format("{0:X2}", bytes[16 * y + x]), policeFixe, Brushes.Black,
                            108 + x * 26, 5 + y * 16);
                    }
                }
            }
            catch { }
            finally
            {
            try
            {
                for (int y = 0; y != 32; ++y)
                {
                    for (int x = 0; x != 16; ++x)
                        g.DrawString(string.Format("{0}", CarOuPoint(bytes[16 * y + x])), policeFixe, Brushes.Green,
                          550 + x * 12, 5 + y * 16);
                }
            }
            catch { }
            }

            if (souris.HasValue)
            {
                // Buffer index of the hovered cell: column 2, row 2 gives 34. The check below
                // skips cells past the end of a short final window.
                int i = souris.Value.Y * 16 + souris.Value.X;
                if (i < bytes.Length)
                {
                    // Outlines the same cell in the hex and character grids; 110 + 442 is 552,
                    // just inside the character column that starts at 550.
                    g.DrawRectangle(Pens.Red, souris.Value.X * 26 + 110, souris.Value.Y * 16 + 7, 20, 16);
                    g.DrawRectangle(Pens.Red, souris.Value.X * 12 + 110 + 442, souris.Value.Y * 16 + 7, 10, 16);
                    // Shows the file offset in hex and decimal, then the byte in hex and decimal,
                    // then the text from the decoder chosen at load.
                    if (enUTF8)
                        g.DrawString(string.Format("{0:X8}({0}): code {1:X2}({1}{2})", i + adresseBase/16*16, bytes[i], UTF8De(bytes, i)), 
                            policeFixe, Brushes.Red, 6, 532);
                    else
                        g.DrawString(string.Format("{0:X8}({0}): code {1:X2}({1}{2})", i + adresseBase/16*16, bytes[i], ISO8859De(bytes, i)), 
                            policeFixe, Brushes.Red, 6, 532);
                }
                else
                    g.DrawString("View Hexa, by J.T. 2011-2013", policeFixe, Brushes.Gray, 6, 532);
            }
            else
                g.DrawString("View Hexa, by J.T. 2011-2013", policeFixe, Brushes.Gray, 6, 532);

            if (enUTF8)
                g.DrawString("(UTF-8)", policeFixe, Brushes.Black, ClientSize.Width - 100, 532);
        }

        /// <summary>
        /// Looks only at the loaded window, so a lead byte near the end of the buffer is reported
        /// as a first byte even when the file goes on. C3 A9 gives (0x03 &lt;&lt; 6) + 0x29 = 0xE9,
        /// 'é'. E2 82 AC gives 0x2000 + 0x80 + 0x2C = 0x20AC, '€'. Four-byte leads and continuation
        /// bytes are only named, not decoded.
        /// </summary>
        string UTF8De(byte[] bytes, int a)
        {
            byte b = bytes[a];

            if (b < 32)
                return ", " + contrôles[b];
            else if (32 <= b && b < 127)
                return ", '" + (char)b + "'";
            else if ((b & 0xE0) == 0xC0)
            {
                if (a + 1 >= bytes.Length) return ", first of a two-byte UTF-8 encoded character";
                return ", two-byte UTF-8 encoded '" + (char)(((b & 0x1F) << 6) + (bytes[a + 1] & 0x3F)) + "'";
            }
            else if ((b & 0xF0) == 0xE0)
            {
                if (a + 2 >= bytes.Length) return ", first of a three-byte UTF-8 encoded character";
                return ", three-byte UTF-8 encoded '" + (char)(((b & 0xF) << 12) + ((bytes[a + 1] & 0x3F) << 6) + (bytes[a + 2] & 0x3F)) + "'";
            }
            else if ((b & 0xF8) == 0xF0)
                return ", first of a four-byte UTF-8 encoded character";
            else if ((b & 0xC0) == 0x80)
                return ", part of a UTF-8 encoded character";
            // Byte 127 and bytes 0xF8 to 0xFF match no case and get no description.
            return "";
        }

        /// <summary>
        /// Casting the byte to char gives the Latin-1 character with the same code, so 0xE9 gives
        /// 'é'. Bytes 128 to 159 are C1 control codes with no glyph, so only the numbers are shown.
        /// </summary>
        string ISO8859De(byte[] bytes, int a)
        {
            byte b = bytes[a];
            if (b < 32)
                return ", " + contrôles[b];
            else if (128 <= b && b < 160)
                return ""; // non affichable
            return ", ISO-8859: '" + (char)b + "'";
        }

        void ChargerFichier()
        {
            // Row-aligned start: base 600 gives 592.
            int i = adresseBase / 16 * 16; // doit être sur une ligne de 16 chars
            try
            {
                if (f == null)
                {
                    // Runs only after a reset; later windows reuse the open stream.
                    f = File.OpenRead(Program.NomFic);

                    enUTF8 = false;
                    if (f.Length >= 3)
                    {
                        byte[] octet = new byte[3];
                        f.Read(octet, 0, 3);
                        // EF BB BF is the UTF-8 byte order mark. Any other start falls back to the
                        // statistical check, which reads on from offset 3.
                        enUTF8 = octet[0] == 0xEF && octet[1] == 0xBB && octet[2] == 0xBF;

                        if (!enUTF8) CheckFileType();
                    }
                    // A file of 512 bytes or less fits on one screen.
                    scroll.Visible = f.Length > 512;
                    if (scroll.Visible)
                    {
                        // Maximum is length - 1 + 511 with LargeChange 512, so the largest value a
                        // user can scroll to is length - 1, the last byte, and its row stays on
                        // screen. The value goes back to the base first, so a lower Maximum does not
                        // move it and raise ValueChanged.
                        scroll.Value = adresseBase;
                        scroll.Maximum = (int)f.Length - 1;
                        scroll.SmallChange = 16;
                        scroll.Maximum += 511;
                        scroll.LargeChange = 512;
                    }
                }
                // Keeps the thumb in step after key navigation. Assigning the value the bar
                // already has raises no ValueChanged, so this does not loop back into a reload.
                if (scroll.Visible)
                    scroll.Value = adresseBase;
                scroll.Focus();
                // With a length of 1000 and a start of 592, this reads 408 bytes, so the last
                // window is short rather than read past the end.
                bytes = new byte[Math.Min(512, f.Length - i)];
                f.Seek(i, SeekOrigin.Begin);
                f.Read(bytes, 0, bytes.Length);
                Text = "View Hexa - " + Program.NomFic;
            }
            catch
            {
                // Any failure to open, seek or read leaves bytes null, so OnPaint shows the
                // welcome screen.
                bytes = null;
            }
        }

        /// <summary>
        /// Counts lead bytes of the form 11xxxxxx followed by a 10xxxxxx byte against all bytes
        /// with the high bit set; UTF-8 is chosen when at least one such pair exists and pairs
        /// reach half the high bytes. With 10 high bytes forming 4 pairs, total is 10, paires 4, and
        /// 4 &lt; 5 keeps Latin-1.
        /// </summary>
        private void CheckFileType()
        {
            byte[] buf = new byte[4096];
            // The stream already sits after the three bytes read for the mark, so this samples
            // from offset 3 on.
            int size = f.Read(buf, 0, 4096);
            int paires = 0, total = 0;
            for (int i = 0; i < size; i++)
            {
                byte b = buf[i];
                if ((b & 0x80) != 0x00) ++total;
                // The size - 1 bound keeps buf[i + 1] inside the data read.
                if ((b & 0xC0) == 0xC0 && i < size - 1 && (buf[i + 1] & 0xC0) == 0x80)
                {
                    ++paires;
                }
            }
            // total / 2 is integer division, so with 9 high bytes, 4 pairs already suffice.
            if (paires > 0 && paires >= total / 2)
                enUTF8 = true;
        }

        /// <summary>
        /// Fills the character column: only printable ASCII is shown, and every other byte becomes
        /// a dot whatever the encoding.
        /// </summary>
        private char CarOuPoint(byte b)
        {
            if (32 <= b && b < 127)
                return (char)b;
            else
                return '∙';
        }

        /// <summary>
        /// Clearing both the buffer and the stream makes the next paint reopen the chosen file at
        /// offset 0 and redo encoding detection and scroll bar setup.
        /// </summary>
        private void Form1_DoubleClick(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Multiselect = false;
            ofd.CheckFileExists = true;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                Program.NomFic = ofd.FileName;
                bytes = null;
                adresseBase = 0;
                if (f != null) f.Dispose();
                f = null;
                Refresh();
            }
        }

        /// <summary>
        /// Only the first dropped path is used; DragOver already refuses anything other than one
        /// existing file.
        /// </summary>
        private void Form1_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fichiers = (string[])e.Data.GetData(DataFormats.FileDrop);
                Program.NomFic = fichiers[0];
                bytes = null;
                if (f != null) f.Dispose();
                f = null;
                adresseBase = 0;
                Refresh();
            }
        }


        private void Form1_DragOver(object sender, DragEventArgs e)
        {
            // Starts at None so any drop not accepted below shows the no-drop cursor.
            e.Effect = DragDropEffects.None;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fichiers = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (fichiers != null && fichiers.Length == 1 && File.Exists(fichiers[0]))
                    e.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Hovered cell as column 0 to 15 and row 0 to 31 in either grid; null when the pointer is
        /// outside both grids.
        /// </summary>
        Point? souris = null;
        private void Form1_MouseClick(object sender, MouseEventArgs e)
        {

        }
        private void Form1_MouseMove(object sender, MouseEventArgs e)
        {
            souris = null;
            if (e.Location.Y >= 5 && e.Location.Y < 5 + 32 * 16)
            {
                if (e.Location.X >= 108 && e.Location.X < 108 + 16 * 26)
                {
                    // Hex columns are 26 pixels wide from x 108, so X 160, Y 40 gives column 2,
                    // row 2.
                    souris = new Point((e.Location.X - 108) / 26, (e.Location.Y - 5) / 16);
                }
                else if (e.Location.X >= 550 && e.Location.X < 550 + 16 * 12)
                {
                    // Character columns are 12 pixels wide from x 550, and both grids map to the
                    // same cell.
                    souris = new Point((e.Location.X - 550) / 12, (e.Location.Y - 5) / 16);
                }
            }
            // Repaints on every move so the highlight and status line follow the pointer; the
            // buffer stays loaded, so nothing is reread.
            Refresh();
        }
        private void Form1_MouseLeave(object sender, EventArgs e)
        {
            souris = null;
            Refresh();
        }

        private void scroll_Scroll(object sender, ScrollEventArgs e)
        {

        }

        private void scroll_ValueChanged(object sender, EventArgs e)
        {
            // Dragging the thumb can give any value, not only multiples of 16; loading rounds it
            // down.
            adresseBase = scroll.Value;
            bytes = null;
            Refresh();
        }

        private void Form1_KeyPress(object sender, KeyPressEventArgs e)
        {

        }

        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            if (f == null) return;
            // Lets the reload be skipped when a key changes nothing, such as Page Up at offset 0,
            // where -512 clamps back to 0.
            int originale = adresseBase;
            switch (e.KeyCode)
            {
                case Keys.Next: adresseBase += 512; break; //page down
                case Keys.Prior: adresseBase -= 512; break; //page up
                case Keys.Up: adresseBase -= 16; break;
                case Keys.Down: adresseBase += 16; break;
                case Keys.Home: adresseBase = 0; break;
                // The clamp below brings this down to length - 1.
                case Keys.End: adresseBase = (int)f.Length; break;
            }
            // Clamped to 0..length - 1; End puts the base at the last byte, so the last row is
            // shown at the top.
            adresseBase = Math.Max(0, Math.Min((int)f.Length - 1, adresseBase));

            if (originale != adresseBase)
            {
                // Moving the thumb raises ValueChanged, which sets the same base and clears the
                // buffer again.
                if (scroll.Visible)
                    scroll.Value = adresseBase;
                e.Handled = true;
                bytes = null;
                Refresh();
            }
        }
    }
}
