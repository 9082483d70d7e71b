// Exemple : un bouton simulé (stubs/) posé sur le lecteur simulé, piloté par la vraie classe KT20.
// Usage : dotnet run --project example [DS1921G|DS1922L|DS1922T]
using System;
using com.dalsemi.onewire;
using Protocoles.Norneren;
using Simulateur;

namespace Exemple
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Without an argument the simulated button is a DS1922L; a name starting with DS1921
            // gives family 0x21 and any other name gives family 0x41.
            Bouton bouton = new Bouton(args.Length > 0 ? args[0] : "DS1922L");
            // Signature que EcrireConfiguration écrit
            bouton.Memoire[0] = 0x4B;
            bouton.Memoire[1] = 0x49;
            bouton.Memoire[2] = 0x4D;
            bouton.Memoire[3] = 0x4F;
            bouton.Temperature = 21.3;
            // The access provider hands out one static reader, so any later search of the default
            // adapter finds the button placed here.
            OneWireAccessProvider.getDefaultAdapter().Poser(bouton);

            KT20.KT20 kt20 = new KT20.KT20();
            Console.WriteLine("Identifier : " + kt20.Identifier() + " - " + kt20.Designation + " " + kt20.NumeroSerie + ", code " + kt20.Code);
            Console.WriteLine("LireConfiguration : " + kt20.LireConfiguration() + " - état " + kt20.Campagne.Etat);

            // campagne is a reference, not a copy, so the settings below change the object that
            // kt20.Campagne returned.
            Campagnes.Campagne campagne = kt20.Campagne;
            campagne.Nom = "Chambre froide";
            campagne.Commentaire = "Exemple";
            campagne.Voies[0].Nom = "Sonde";
            campagne.Voies[0].SeuilBas.Valeur = 2;
            campagne.Voies[0].SeuilBas.Activer = true;
            campagne.Voies[0].SeuilHaut.Valeur = 8;
            campagne.Voies[0].SeuilHaut.Activer = true;
            // 600 seconds means 10 minutes between samples.
            campagne.IntervalleEnregistrement = 600;
            campagne.ConditionDepart = Module_Kistock2015.ConditionDepart.BOUTON;
            campagne.ConditionArret = Module_Kistock2015.ConditionArret.MANUELLE;
            Console.WriteLine("EcrireConfiguration : " + kt20.EcrireConfiguration());

            // Le bouton enregistre un échantillon à chaque intervalle
            for (int i = 0; i < 5; i++)
            {
                // Samples of 4, 5, 6, 7 and 8 °C: the last one equals the high threshold of 8 set
                // above, and none goes below the low threshold of 2.
                bouton.Temperature = 4 + i;
                // Each call logs at most one sample and moves the button's clock on by one
                // interval, so no real waiting is needed; nothing is logged unless a mission is
                // running.
                bouton.Echantillonner();
            }

            Console.WriteLine("Identifier : " + kt20.Identifier());
            // null means no progress callback during the download.
            Console.WriteLine("DechargerCampagne : " + kt20.DechargerCampagne(null) + " - " + campagne.Nom + ", état " + campagne.Etat + ", alarme " + kt20.AlarmeActive);
            foreach (Campagnes.Point point in campagne.Voies[0].Valeurs)
            {
                Console.WriteLine("  " + point.DateHeure.ToString("yyyy-MM-dd HH:mm:ss") + "  " + point.Valeur + " " + campagne.Voies[0].Unite.Code);
            }
            Console.WriteLine("LirePointDirect : " + kt20.LirePointDirect()[0].Valeur);
            Console.WriteLine("ArreterCampagne : " + kt20.ArreterCampagne() + " - état " + campagne.Etat);
        }
    }
}
