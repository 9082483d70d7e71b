/*
 * Exercises the KT20 driver against simulated buttons of three models placed on the shared
 * adapter, with tests for identification, configuration, download and unit conversion. Every class
 * but Conversions inherits Banc. Banc places a button carrying the signature and a 2.0-degree
 * offset, and Configurer runs the same cycle as the program: identify, read, adjust the campaign,
 * write, then identify and read back. The download tests push samples through the button's
 * Echantillonner, then call Identifier before DechargerCampagne or read the live point. Expected
 * values therefore include the offset and the unit conversion, and some tests also check for lines
 * in Evenements.txt.
 */
using System;
using System.Linq;
using Campagnes;
using com.dalsemi.onewire;
using Produits;
using Xunit;
using static Protocoles.Norneren.Module;
using static Protocoles.Norneren.Module_Kistock2015;
using static Utilisateurs.Evenement;

namespace KT20.Tests
{
    public class Identification : Banc
    {
        /// <summary>
        /// Each model must come back with its own designation and code, and the serial number must
        /// equal the simulated button's address.
        /// </summary>
        [Theory]
        [InlineData("DS1921G", "KT20-G", 112)]
        [InlineData("DS1922L", "KT20-L", 112)]
        [InlineData("DS1922T", "KT20-T", 113)]
        public void IdentifierReconnaitLeBouton(string modele, string designation, int code)
        {
            Poser(modele);
            Assert.Equal(Resultat.OK, _kt20.Identifier());
            Assert.Equal(_bouton.Adresse, _kt20.NumeroSerie);
            Assert.Equal(designation, _kt20.Designation);
            Assert.Equal(code, _kt20.Code);
        }

        [Fact]
        public void IdentifierSansBoutonOuSansSignature()
        {
            // No button has been placed yet, so identification fails at the communication stage.
            // Once a button without the signature bytes is present, it fails as incompatible
            // instead, which keeps the two errors distinct.
            Assert.Equal(Resultat.KO_Communication, _kt20.Identifier());
            Poser("DS1922L", false);
            Assert.Equal(Resultat.KO_NonCompatible, _kt20.Identifier());
        }
    }

    public class Configuration : Banc
    {
        // Seuils de 10 et 30 °C (50 et 86 °F), moins l'offset de 2 degrés à l'écriture, plus l'offset à la lecture.
        [Theory]
        [InlineData("DS1921G", true, 600)]
        [InlineData("DS1922L", false, 90)]
        [InlineData("DS1922T", true, 600)]
        public void ConfigurationEcriteEstRelue(string modele, bool fahrenheit, int intervalle)
        {
            // Both thresholds are enabled and the stop condition is set to overwrite, so the
            // read-back must restore the names, unit, threshold values, flags and interval. The
            // start condition is never set here and is expected to read back as BOUTON.
            Campagne campagne = Configurer(modele, c =>
            {
                c.Nom = "Chambre froide";
                c.Commentaire = "Livraison du matin";
                c.Voies[0].Nom = "Sonde";
                c.Voies[0].Unite.Code = fahrenheit ? Unites.DEGRE_FAHRENHEIT : Unites.DEGRE_CELSIUS;
                c.Voies[0].SeuilBas.Valeur = fahrenheit ? 50 : 10;
                c.Voies[0].SeuilBas.Activer = true;
                c.Voies[0].SeuilHaut.Valeur = fahrenheit ? 86 : 30;
                c.Voies[0].SeuilHaut.Activer = true;
                c.IntervalleEnregistrement = intervalle;
                c.ConditionArret = ConditionArret.ECRASEMENT_DONNEES;
            });
            Voie voie = campagne.Voies[0];
            Assert.Equal(("Chambre froide", "Livraison du matin", "Sonde"), (campagne.Nom, campagne.Commentaire, voie.Nom));
            Assert.Equal(fahrenheit ? Unites.DEGRE_FAHRENHEIT : Unites.DEGRE_CELSIUS, voie.Unite.Code);
            Assert.Equal(fahrenheit ? 50f : 10f, voie.SeuilBas.Valeur, 0.01f);
            Assert.Equal(fahrenheit ? 86f : 30f, voie.SeuilHaut.Valeur, 0.01f);
            Assert.True(voie.SeuilBas.Activer && voie.SeuilHaut.Activer && _kt20.AlarmeActive);
            Assert.Equal(intervalle, campagne.IntervalleEnregistrement);
            Assert.Equal(ConditionDepart.BOUTON, campagne.ConditionDepart);
            Assert.Equal(ConditionArret.ECRASEMENT_DONNEES, campagne.ConditionArret);
            Assert.Equal(EtatCampagne.PRET, campagne.Etat);
            // Bytes 224 to 226 must still hold 20, 0, 20 as Poser laid them out, so writing the
            // configuration leaves the stored offset untouched.
            Assert.Equal(new sbyte[] { 20, 0, 20 }, _bouton.Memoire.Skip(224).Take(3));
            // Seul le chemin du DS1922 note le paramétrage envoyé dans le journal.
            if (modele != "DS1921G")
            {
                Assert.Contains(Journal(), l => l.Contains(TypesEvenements.NORNEREN_KISTOCK_PARAMETRAGE_ENVOYE.ToString()) && l.Contains(_bouton.Adresse));
            }
        }

        [Theory]
        [InlineData("DS1921G", ConditionDepart.DATE_HEURE)]
        [InlineData("DS1922L", ConditionDepart.DATE_HEURE)]
        [InlineData("DS1922L", ConditionDepart.ALARME)]
        public void ConditionsDeDepart(string modele, ConditionDepart depart)
        {
            // The start date is set two hours ahead. For DATE_HEURE the read-back only has to fall
            // within two minutes of it either way, and the stop condition, never set here, must
            // read back as MANUELLE.
            DateTime dateDepart = DateTime.Now.AddHours(2);
            Campagne campagne = Configurer(modele, c =>
            {
                c.Voies[0].SeuilBas.Activer = true;
                c.IntervalleEnregistrement = 600;
                c.ConditionDepart = depart;
                c.DateDepart = dateDepart;
            });
            Assert.Equal(depart, campagne.ConditionDepart);
            Assert.Equal(ConditionArret.MANUELLE, campagne.ConditionArret);
            Assert.Equal(EtatCampagne.PRET, campagne.Etat);
            if (depart == ConditionDepart.DATE_HEURE)
            {
                Assert.InRange(campagne.DateDepart, dateDepart.AddMinutes(-2), dateDepart.AddMinutes(2));
            }
        }

        [Theory]
        [InlineData("DS1921G")]
        [InlineData("DS1922L")]
        public void AlarmeActivePuisDesactivee(string modele)
        {
            // Enabling only the high threshold is enough to make AlarmeActive true. Clearing both
            // flags and writing again must turn it off after the read-back.
            Configurer(modele, c => c.Voies[0].SeuilHaut.Activer = true);
            Assert.True(_kt20.AlarmeActive);
            _kt20.Campagne.Voies[0].SeuilBas.Activer = false;
            _kt20.Campagne.Voies[0].SeuilHaut.Activer = false;
            Assert.Equal(Resultat.OK, _kt20.EcrireConfiguration());
            Relire();
            Assert.False(_kt20.AlarmeActive || _kt20.Campagne.Voies[0].SeuilHaut.Activer);
        }
    }

    public class Releves : Banc
    {
        // Offset de 2 degrés ajouté, 100 °C ramené à 85 °C, en °F.
        [Theory]
        [InlineData("DS1921G")]
        [InlineData("DS1922L")]
        public void ValeursDechargees(string modele)
        {
            Configurer(modele, c =>
            {
                c.Voies[0].Unite.Code = Unites.DEGRE_FAHRENHEIT;
                c.IntervalleEnregistrement = 600;
            });
            // With the 2-degree offset the three samples become 22, 23.5 and 102 °C, and the last
            // is brought down to 85 °C. In Fahrenheit that gives 22 × 1.8 + 32 = 71.6, 23.5 × 1.8
            // + 32 = 74.3 and 85 × 1.8 + 32 = 185.
            foreach (double temperature in new[] { 20, 21.5, 100 })
            {
                _bouton.Temperature = temperature;
                _bouton.Echantillonner();
            }
            Assert.Equal(Resultat.OK, _kt20.Identifier());
            Assert.Equal(Resultat.OK, _kt20.DechargerCampagne(null));
            Campagne campagne = _kt20.Campagne;
            Point[] valeurs = campagne.Voies[0].Valeurs;
            Assert.Equal(new[] { 71.6f, 74.3f, 185f }, valeurs.Select(p => (float)Math.Round(p.Valeur, 1)));
            // Point i is dated DateDepart plus 600 × i seconds, so the third point is 1200 s after
            // the start. The start itself must lie within the last minute.
            Assert.Equal(valeurs.Select((p, i) => campagne.DateDepart.AddSeconds(600 * i)), valeurs.Select(p => p.DateHeure));
            Assert.InRange(campagne.DateDepart, DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Contains(Journal(), l => l.Contains(TypesEvenements.NORNEREN_KISTOCK_VALEURS_LUES.ToString()) && l.Contains(_bouton.Adresse));
        }

        // Trois échantillons de plus que la capacité : les trois premiers sont écrasés.
        [Theory]
        [InlineData("DS1921G", 2048)]
        [InlineData("DS1922L", 8192)]
        public void EcrasementGardeLesPlusRecentes(string modele, int capacite)
        {
            Configurer(modele, c =>
            {
                c.IntervalleEnregistrement = 600;
                c.ConditionArret = ConditionArret.ECRASEMENT_DONNEES;
            });
            // The first sample starts the campaign, and reading back at that point captures its
            // start date before any sample is overwritten.
            _bouton.Temperature = 10;
            _bouton.Echantillonner();
            Relire();
            DateTime premier = _kt20.Campagne.DateDepart;
            // Samples 1 to capacite + 2 follow, which makes capacite + 3 in all counting the
            // first. Only the last three, indexes capacite to capacite + 2, are at 30 °C. For
            // DS1921G that is 2051 samples, of which indexes 3 to 2050 are kept.
            for (int i = 1; i < capacite + 3; i++)
            {
                _bouton.Temperature = i < capacite ? 10 : 30;
                _bouton.Echantillonner();
            }
            Assert.Equal(Resultat.OK, _kt20.Identifier());
            Assert.Equal(Resultat.OK, _kt20.DechargerCampagne(null));
            Point[] valeurs = _kt20.Campagne.Voies[0].Valeurs;
            Assert.Equal(capacite, valeurs.Length);
            // Dropping samples 0 to 2 makes sample 3 the oldest kept point, dated 3 × 600 = 1800 s
            // after the first start date.
            Assert.Equal(premier.AddSeconds(3 * 600), valeurs[0].DateHeure);
            // The last four kept points are sample capacite − 1 at 10 °C and the three at 30 °C,
            // each raised by the 2-degree offset to 12 and 32.
            Assert.Equal(new[] { 12f, 32f, 32f, 32f }, valeurs.Skip(capacite - 4).Select(p => p.Valeur));
        }

        [Theory]
        [InlineData("DS1921G")]
        [InlineData("DS1922L")]
        public void CampagneArretee(string modele)
        {
            // A single sample moves the campaign from PRET to EN_COURS. ArreterCampagne must then
            // leave it ARRETE after the read-back.
            Configurer(modele, c => c.IntervalleEnregistrement = 600);
            _bouton.Echantillonner();
            Relire();
            Assert.Equal(EtatCampagne.EN_COURS, _kt20.Campagne.Etat);
            Assert.Equal(Resultat.OK, _kt20.ArreterCampagne());
            Relire();
            Assert.Equal(EtatCampagne.ARRETE, _kt20.Campagne.Etat);
        }

        // 23,3 °C au demi-degré près : 23,5 °C, soit 74,3 °F ; plus rien une fois le bouton retiré.
        [Theory]
        [InlineData("DS1921G")]
        [InlineData("DS1922L")]
        public void PointDirectPuisBoutonRetire(string modele)
        {
            Configurer(modele, c => c.Voies[0].Unite.Code = Unites.DEGRE_FAHRENHEIT);
            _bouton.Temperature = 23.3;
            Assert.Equal(74.3f, _kt20.LirePointDirect()[0].Valeur, 0.01f);
            // With the button removed, the live point reads as NaN rather than failing, while
            // LireConfiguration reports KO_Communication.
            OneWireAccessProvider.getDefaultAdapter().Retirer(_bouton);
            Assert.True(float.IsNaN(_kt20.LirePointDirect()[0].Valeur));
            Assert.Equal(Resultat.KO_Communication, _kt20.LireConfiguration());
        }
    }

    public class Conversions
    {
        [Fact]
        public void CelsiusEtFahrenheit()
        {
            Unite celsius = new Unite(Unites.DEGRE_CELSIUS);
            Unite fahrenheit = new Unite(Unites.DEGRE_FAHRENHEIT);
            // 100 °C gives 100 × 1.8 + 32 = 212 °F, and −40 is the same value on both scales.
            // Converting a unit to itself returns the value unchanged.
            Assert.Equal(212f, new Conversion(celsius, fahrenheit).ConvertirValeur(100f));
            Assert.Equal(-40f, new Conversion(fahrenheit, celsius).ConvertirValeur(-40f));
            Assert.Equal(37f, new Conversion(celsius, celsius).ConvertirValeur(37f));
        }
    }
}
