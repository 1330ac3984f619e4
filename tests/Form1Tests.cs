/*
 * NUnit tests for the Form1 hex viewer. The Fenetre subclass calls Form1's protected On* methods
 * to stand in for keys, mouse, double-click and drag-and-drop, and it reads Form1's private fields
 * and methods through reflection. Each test writes temporary files through Fichier and opens them
 * with Ouvrir or Lancer. Both record what they create, so TearDown can dispose the windows and
 * then delete the files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using NUnit.Framework;

namespace VoirHexa.Tests
{
    /// <summary>
    /// Form1 driven through the handlers that InitializeComponent wires to its events.
    /// </summary>
    class Fenetre : Form1
    {
        /// <summary>
        /// Calling the protected On* methods raises the same events a user action would, so the
        /// handlers wired by InitializeComponent run without real input.
        /// </summary>
        public void Touche(Keys touche) { OnKeyDown(new KeyEventArgs(touche)); }
        public void Survoler(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0)); }
        public void Quitter() { OnMouseLeave(EventArgs.Empty); }
        public void DoubleCliquer() { OnDoubleClick(EventArgs.Empty); }
        public void Deposer(string fichier) { OnDragDrop(Glisse(fichier)); }

        /// <summary>
        /// Returns the Effect the DragOver handler left in the arguments, which is None unless the
        /// handler accepted the drop.
        /// </summary>
        public DragDropEffects Glisser(params string[] fichiers)
        {
            DragEventArgs e = Glisse(fichiers);
            OnDragOver(e);
            return e.Effect;
        }

        static DragEventArgs Glisse(params string[] fichiers)
        {
            // Arguments in order: FileDrop data holding the paths, key state 0, position (0, 0),
            // allowed effect Copy, current effect None.
            return new DragEventArgs(new DataObject(DataFormats.FileDrop, fichiers), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
        }

        public object Champ(string nom)
        {
            // The lookup is on typeof(Form1) because the fields are declared there and not on
            // Fenetre. An unknown name makes GetField return null, so the GetValue call throws.
            return typeof(Form1).GetField(nom, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
        }

        public int AdresseBase { get { return (int)Champ("adresseBase"); } }
        public byte[] Octets { get { return (byte[])Champ("bytes"); } }
        public bool EnUTF8 { get { return (bool)Champ("enUTF8"); } }
        public ScrollBar Defilement { get { return (ScrollBar)Champ("scroll"); } }

        public string Decoder(string methode, byte[] octets, int a)
        {
            // Calls a private Form1 method taking (byte[], int) and returning string, such as
            // UTF8De or ISO8859De.
            return (string)typeof(Form1).GetMethod(methode, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, new object[] { octets, a });
        }
    }

    [TestFixture]
    public class Form1Tests
    {
        List<string> fichiers = new List<string>();
        List<Form> fenetres = new List<Form>();

        [TearDown]
        public void Nettoyer()
        {
            // Windows are disposed before their files are deleted, because a viewer still holding
            // a file open would make File.Delete throw.
            fenetres.ForEach(f => f.Dispose());
            fichiers.ForEach(File.Delete);
            fenetres.Clear();
            fichiers.Clear();
        }

        string Fichier(byte[] contenu)
        {
            // GetTempFileName creates an empty file, and WriteAllBytes then replaces its content.
            string nom = Path.GetTempFileName();
            File.WriteAllBytes(nom, contenu);
            fichiers.Add(nom);
            return nom;
        }

        // Bytes that differ from their neighbours 16 or 32 places away, and form no UTF-8 pair.
        static byte[] Suite(int longueur)
        {
            // Example: index 251 wraps back to 0, and index 300 gives 49.
            return Enumerable.Range(0, longueur).Select(i => (byte)(i % 251)).ToArray();
        }

        Fenetre Ouvrir(string fichier)
        {
            // Program is a static class, so its static NomFic is set with a null target. It must
            // be set before the Fenetre is built for the window to show that file.
            typeof(Form1).Assembly.GetType("VoirHexa.Program").GetField("NomFic").SetValue(null, fichier);
            Fenetre f = new Fenetre();
            fenetres.Add(f);
            f.Show();
            // Refresh paints the window at once, so paint-time work has already run before the
            // test reads any field.
            f.Refresh();
            return f;
        }

        static string Lancer(string fichier)
        {
            string titre = null;
            Timer minuterie = new Timer { Interval = 300 };
            minuterie.Tick += delegate
            {
                minuterie.Stop();
                Form f = Application.OpenForms[0];
                f.Refresh();
                titre = f.Text;
                f.Close();
            };
            minuterie.Start();
            // Main blocks in Application.Run until its form closes. The timer ticks on that
            // message loop after 300 ms, stops itself, reads the first form's title and closes the
            // form, which lets Invoke return.
            typeof(Form1).Assembly.EntryPoint.Invoke(null, new object[] { new[] { fichier } });
            minuterie.Dispose();
            return titre;
        }

        [Test]
        public void DemarrageOuvreLeFichierEnArgument()
        {
            string fic = Fichier(Encoding.ASCII.GetBytes("Bonjour"));
            // An existing file puts its path in the title, while a missing one leaves the plain
            // title.
            Assert.AreEqual("View Hexa - " + fic, Lancer(fic));
            Assert.AreEqual("View Hexa", Lancer(fic + ".absent"));
        }

        [Test]
        public void DoubleClicOuvreLeFichierChoisi()
        {
            string premier = Fichier(Suite(2000));
            Fenetre f = Ouvrir(premier);
            // Moving to the end first means the later AdresseBase of 0 shows that opening a new
            // file resets the position.
            f.Touche(Keys.End);
            string choisi = Fichier(Encoding.ASCII.GetBytes("choisi"));
            int essais = 0;
            Timer minuterie = new Timer { Interval = 300 };
            minuterie.Tick += delegate
            {
                Form dialogue = Application.OpenForms.Cast<Form>().Last();
                if (dialogue == f) return;
                // The first tick that finds a dialog fills it in and clicks Open. A dialog still
                // present on a later tick means the choice was refused, and closing it lets the
                // test fail instead of hang.
                if (essais++ > 0)
                {
                    dialogue.Close(); // the choice was refused
                    return;
                }
                foreach (ComboBox c in dialogue.Controls.OfType<ComboBox>())
                    if (c.DropDownStyle != ComboBoxStyle.DropDownList) c.Text = choisi;
                dialogue.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
            };
            minuterie.Start();
            f.DoubleCliquer();
            minuterie.Dispose();
            Assert.AreEqual("View Hexa - " + choisi, f.Text);
            Assert.AreEqual(0, f.AdresseBase);
            CollectionAssert.AreEqual(File.ReadAllBytes(choisi), f.Octets);
            // Throws if the first file was not released when the new one was opened.
            Libere(premier);
        }

        [Test]
        public void GlisserDeposerUnSeulFichierExistant()
        {
            string fic = Fichier(Encoding.ASCII.GetBytes("depose"));
            string premier = Fichier(Suite(2000));
            Fenetre f = Ouvrir(premier);
            // Only a single existing file is accepted: two paths, or a missing path, give None.
            Assert.AreEqual(DragDropEffects.Copy, f.Glisser(fic));
            Assert.AreEqual(DragDropEffects.None, f.Glisser(fic, fic));
            Assert.AreEqual(DragDropEffects.None, f.Glisser(fic + ".absent"));
            f.Touche(Keys.End);
            f.Deposer(fic);
            Assert.AreEqual("View Hexa - " + fic, f.Text);
            Assert.AreEqual(0, f.AdresseBase);
            CollectionAssert.AreEqual(File.ReadAllBytes(fic), f.Octets);
            Libere(premier);
        }

        // Throws while the viewer still holds the file open.
        static void Libere(string fichier)
        {
            // With FileShare.None, the open fails while any other handle to the file is still
            // open.
            using (File.Open(fichier, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Test]
        public void FenetreDe512OctetsEtBarreDeDefilement()
        {
            byte[] contenu = Suite(2000);
            Fenetre f = Ouvrir(Fichier(contenu));
            Assert.IsTrue(f.Defilement.Visible);
            f.Defilement.Value = 37;
            // The position stays at 37 while the shown bytes start at 0x20 (32), the 16-byte row
            // that contains 37. At most 512 bytes are shown.
            Assert.AreEqual(37, f.AdresseBase);
            CollectionAssert.AreEqual(contenu.Skip(0x20).Take(512), f.Octets);
            f.Defilement.Value = 1990;
            // 1990 falls in the row starting at 1984, so only the last 16 bytes are shown.
            CollectionAssert.AreEqual(contenu.Skip(1984), f.Octets);
            // OnKeyDown is protected on Control, so it is reached by reflection. The End key on
            // the scroll bar must keep the same window.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f.Defilement, new object[] { new KeyEventArgs(Keys.End) });
            CollectionAssert.AreEqual(contenu.Skip(1984), f.Octets);
            f.Deposer(Fichier(Suite(600)));
            Assert.AreEqual(0, f.AdresseBase);
            Assert.AreEqual(0, f.Defilement.Value);
            // 512 bytes fit in one window and need no scroll bar, while 513 do not.
            Assert.IsFalse(Ouvrir(Fichier(Suite(512))).Defilement.Visible);
            Assert.IsTrue(Ouvrir(Fichier(Suite(513))).Defilement.Visible);
        }

        [Test]
        public void SurvolDesColonnesHexaEtTexte()
        {
            Fenetre f = Ouvrir(Fichier(Suite(100)));
            // Positions are built as 108 + column×26 and 5 + row×16. The point (186, 37) is
            // expected to map to column 3, row 2.
            f.Survoler(108 + 3 * 26, 5 + 2 * 16);
            Assert.AreEqual(new Point(3, 2), f.Champ("souris"));
            f.Survoler(100, 5);
            Assert.IsNull(f.Champ("souris"));
            // x = 562 is expected to map to column 1 of row 0; a left edge of 100 maps to nothing.
            f.Survoler(562, 5);
            Assert.AreEqual(new Point(1, 0), f.Champ("souris"));
            f.Quitter();
            Assert.IsNull(f.Champ("souris"));
        }

        [Test]
        public void DecodageUTF8EtLatin1()
        {
            // The decoders only need an instance, so this form is never shown.
            Fenetre f = new Fenetre();
            fenetres.Add(f);
            byte[] b = { 0xC3, 0xA9, 0xE2, 0x82, 0xAC, 0x0A, 0xE9, 0x85, 0xC3 };
            // Index 0 starts C3 A9 and index 2 starts E2 82 AC. Index 1 is a continuation byte,
            // and 0x0A is a newline.
            Assert.AreEqual(", two-byte UTF-8 encoded 'é'", f.Decoder("UTF8De", b, 0));
            Assert.AreEqual(", part of a UTF-8 encoded character", f.Decoder("UTF8De", b, 1));
            Assert.AreEqual(", three-byte UTF-8 encoded '€'", f.Decoder("UTF8De", b, 2));
            Assert.AreEqual(", NL", f.Decoder("UTF8De", b, 5));
            // The C3 at the last index has no following byte, so it is described only as a first
            // byte.
            Assert.AreEqual(", first of a two-byte UTF-8 encoded character", f.Decoder("UTF8De", b, 8));
            Assert.AreEqual(", ISO-8859: 'é'", f.Decoder("ISO8859De", b, 6));
            Assert.AreEqual("", f.Decoder("ISO8859De", b, 7));
        }

        [Test]
        public void EncodageParMarqueOuEchantillon()
        {
            // A byte order mark EF BB BF followed by UTF-8 text.
            byte[] marque = { 0xEF, 0xBB, 0xBF, 0x43, 0x61, 0x66, 0xC3, 0xA9 };
            Assert.IsTrue(Ouvrir(Fichier(marque)).EnUTF8);
            Fenetre f = Ouvrir(Fichier(Suite(2000)));
            Assert.IsFalse(f.EnUTF8);
            f.Deposer(Fichier(marque));
            Assert.IsTrue(f.EnUTF8);
            f.Deposer(Fichier(new byte[] { 0xE9 }));
            Assert.IsFalse(f.EnUTF8);
            Assert.IsTrue(Ouvrir(Fichier(Encoding.UTF8.GetBytes("Café naïve"))).EnUTF8);
            Assert.IsFalse(Ouvrir(Fichier(Encoding.GetEncoding("ISO-8859-1").GetBytes("Café naïve"))).EnUTF8);
            Assert.IsFalse(Ouvrir(Fichier(Encoding.ASCII.GetBytes("Cafe naive"))).EnUTF8);
            // After the 3 bytes read for a byte order mark: 4 pairs among 10 high bytes.
            byte[] quatrePaires = { 0x61, 0x62, 0x63, 0xC3, 0xA9, 0xC3, 0xA9, 0xC3, 0xA9, 0xC3, 0xA9, 0xE9, 0xE9 };
            // Four valid pairs among ten high bytes are not enough to mark the file as UTF-8.
            Assert.IsFalse(Ouvrir(Fichier(quatrePaires)).EnUTF8);
        }

        [Test]
        public void TouchesBorneesAuFichier()
        {
            string fic = Fichier(Suite(2000));
            // No file is loaded, so paging must leave the position at 0.
            Fenetre f = Ouvrir(fic + ".absent");
            f.Touche(Keys.Next);
            Assert.AreEqual(0, f.AdresseBase);
            f.Deposer(fic);
            Action<Keys, int> verifier = (touche, adresse) =>
            {
                f.Touche(touche);
                Assert.AreEqual(adresse, f.AdresseBase, touche.ToString());
            };
            // Next and Prior move by 512, and Down and Up move by 16. Prior at 0 stays at 0.
            verifier(Keys.Next, 512);
            verifier(Keys.Down, 528);
            verifier(Keys.Up, 512);
            verifier(Keys.Prior, 0);
            verifier(Keys.Prior, 0);
            // End moves to the last byte (1999), whose row starts at 1984 and leaves 16 bytes
            // shown. Next at the end stays there.
            verifier(Keys.End, 1999);
            Assert.AreEqual(16, f.Octets.Length);
            verifier(Keys.Next, 1999);
            verifier(Keys.Home, 0);
        }
    }
}
