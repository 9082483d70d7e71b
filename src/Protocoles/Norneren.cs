/*
 * Enumerations shared by the campaign classes and the drivers: temperature units, campaign state,
 * recording mode, start and stop conditions and display mode. Also holds the progress callback
 * type used during long work.
 */
namespace Protocoles.Norneren
{
    public static class Module
    {
        public enum Unites
        {
            DEGRE_CELSIUS,
            DEGRE_FAHRENHEIT
        }
    }

    public static class Module_Kistock2015
    {
        public enum EtatCampagne
        {
            /// <summary>
            /// As the first member, PRET is the value a new Campagne's Etat holds until something
            /// sets it.
            /// </summary>
            PRET,
            EN_COURS,
            ARRETE
        }

        public enum ModeEnregistrement
        {
            FIXE
        }

        public enum ConditionDepart
        {
            BOUTON,
            DATE_HEURE,
            ALARME
        }

        public enum ConditionArret
        {
            MANUELLE,
            ECRASEMENT_DONNEES
        }

        public enum ModeAffichage
        {
            COURB_T_O
        }
    }

    public static class Procedures
    {
        /// <summary>
        /// Avancement d'un long travail, tel un déchargement, en pourcentage.
        /// </summary>
        public delegate void Avancement(int pourcentage);
    }
}
