/*
 * Plain data holders for a measurement campaign with no logic of their own. A Campagne carries the
 * device identity, the intervals and the start and stop settings, and owns a list of Voie. Each
 * Voie has its units, two Seuil thresholds and an array of Point readings. Other code fills and
 * reads these properties.
 */
using System;
using System.Collections.Generic;
using Protocoles.Norneren;

namespace Campagnes
{
    /// <summary>
    /// Une campagne de mesure : sa configuration, ses voies et leurs valeurs.
    /// </summary>
    public class Campagne
    {
        #region "Propriétés"
        public string Nom { get; set; } = "";
        public string Commentaire { get; set; } = "";
        public string NumeroSerieAppareil { get; set; } = "";
        public int CodeAppareil { get; set; }
        public string DesignationAppareil { get; set; } = "";
        public string VersionAppareil { get; set; } = "";
        /// <summary>
        /// Get-only and empty at first: voies are added to this list, never swapped for another,
        /// and Voies[0] needs at least one entry.
        /// </summary>
        public List<Voie> Voies { get; } = new List<Voie>();
        public Module_Kistock2015.EtatCampagne Etat { get; set; }
        // Intervalles en secondes
        public int IntervalleEnregistrement { get; set; }
        public int IntervalleMesure { get; set; }
        public uint NbPoints { get; set; }
        public int NombreValeursMax { get; set; }
        public Module_Kistock2015.ModeEnregistrement MethodeEnregistrement { get; set; }
        public Module_Kistock2015.ConditionDepart ConditionDepart { get; set; }
        public DateTime DateDepart { get; set; }
        public Module_Kistock2015.ConditionArret ConditionArret { get; set; }
        public Module_Kistock2015.ModeAffichage ModeAffichage { get; set; }
        #endregion
    }

    public class Voie
    {
        #region "Propriétés"
        public string Nom { get; set; } = "";
        public bool Enregistrer { get; set; }
        public int NumeroVoie { get; set; }
        public int CodeSonde { get; set; }
        public int CodeAppareil { get; set; }
        /// <summary>
        /// Each voie gets its own Unite objects, whose Code starts at DEGRE_CELSIUS, the enum's
        /// first member.
        /// </summary>
        public Unite Unite { get; set; } = new Unite();
        public Unite UniteModifier { get; set; } = new Unite();
        public Seuil SeuilHaut { get; set; } = new Seuil();
        public Seuil SeuilBas { get; set; } = new Seuil();
        /// <summary>
        /// An empty array rather than null, so looping over a voie with no readings yet runs zero
        /// times.
        /// </summary>
        public Point[] Valeurs { get; set; } = new Point[0];
        #endregion
    }

    public class Seuil
    {
        public bool Activer { get; set; }
        public float Valeur { get; set; }
    }

    public class Point
    {
        public float Valeur { get; set; }
        public DateTime DateHeure { get; set; }
    }
}
