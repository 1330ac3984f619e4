using System;
using System.Windows.Forms;

namespace VoirHexa
{
    static class Program
    {
        /// <summary>
        /// Nom du fichier affiché.
        /// </summary>
        public static string NomFic;

        /// <summary>
        /// Point d'entrée principal de l'application; le premier argument est le fichier à afficher.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
                NomFic = args[0];
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
