using System;
using System.IO;

namespace Utilisateurs
{
    /// <summary>
    /// Journal des événements : une ligne datée par événement, dans un fichier texte du dossier du programme.
    /// </summary>
    public static class Evenement
    {
        public enum TypesSources
        {
            PROGRAMME
        }

        public enum TypesEvenements
        {
            NORNEREN_KISTOCK_PARAMETRAGE_ENVOYE,
            NORNEREN_KISTOCK_VALEURS_LUES
        }

        public static void AjouterEvenement(string source, TypesSources typeSource, TypesEvenements typeEvenement, string texte)
        {
            string ligne = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + source + "\t" + typeSource + "\t" + typeEvenement + "\t" + texte;
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "Evenements.txt"), ligne + Environment.NewLine);
        }
    }
}
