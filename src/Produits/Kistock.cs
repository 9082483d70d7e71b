/*
 * Defines the result codes and the abstract base that device drivers derive from. The base holds
 * identity fields that subclasses fill and exposes them read-only. It creates one Campagne per
 * instance. It declares the operations each driver implements: identify, read or write the
 * configuration, download, stop, take a live reading and set the clock.
 */
using System;

namespace Produits
{
    public enum Resultat
    {
        OK,
        KO_Communication,
        KO_NonCompatible
    }

    public enum Classe
    {
    }

    /// <summary>
    /// Base des pilotes d'appareils : l'identité de l'appareil, sa campagne et les travaux que chaque pilote
    /// réalise à sa façon.
    /// </summary>
    public abstract class Kistock
    {
        #region "Variables"
        protected int _code = 0;
        protected string _numSerie = "";
        protected string _motDePasse = "";
        protected string _designation = "";
        protected string _version = "";
        protected Classe _codeClasse;
        protected bool _afficheur = false;
        protected Campagnes.Campagne _campagne = null;
        #endregion

        #region "Propriétés"
        public int Code
        {
            get { return _code; }
        }

        public string NumeroSerie
        {
            get { return _numSerie; }
        }

        public string Designation
        {
            get { return _designation; }
        }

        public string Version
        {
            get { return _version; }
        }

        /// <summary>
        /// Returns the same object on each read, so changes made through it reach the driver's
        /// campaign.
        /// </summary>
        public Campagnes.Campagne Campagne
        {
            get { return _campagne; }
        }

        public abstract int PourcentageBatterie { get; }
        #endregion

        #region "Constructeurs et destructeurs"
        protected Kistock()
        {
            // The campaign exists from construction, so Campagne is not null on a new driver.
            _campagne = new Campagnes.Campagne();
        }
        #endregion

        #region "Méthodes Publiques"
        public abstract int AutonomiePileEnJour();
        public abstract Resultat Identifier();
        public abstract Resultat LireConfiguration();
        public abstract Resultat EcrireConfiguration();
        /// <summary>
        /// mMethodeAvancement receives progress as a percentage; the example passes null.
        /// </summary>
        public abstract Resultat DechargerCampagne(Protocoles.Norneren.Procedures.Avancement mMethodeAvancement);
        public abstract bool VerifierAppareilIdentique();
        public abstract Resultat ArreterCampagne();
        public abstract Campagnes.Point[] LirePointDirect();
        public abstract Resultat EcrireDateHeure(DateTime dDateHeure);
        #endregion
    }
}
