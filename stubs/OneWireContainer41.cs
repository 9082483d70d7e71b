// Stand-in for the 1-Wire API's OneWireContainer41, the DS1922L or DS1922T on the reader: the members that KT20
// calls. The mission results are what loadMissionResults read: the register page and the samples kept.
using System;
using com.dalsemi.onewire.adapter;
using Simulateur;

namespace com.dalsemi.onewire.container
{
    public class OneWireContainer41 : OneWireContainer
    {
        #region "Variables"
        private sbyte[] _resultats = null;
        private sbyte[] _echantillons = null;
        #endregion

        public OneWireContainer41(DSPortAdapter sourceAdapter, string newAddress) : base(sourceAdapter, newAddress)
        {
        }

        public override string getName()
        {
            return Bouton.Modele;
        }

        #region "Mission"
        // The rate is kept in minutes when it is whole minutes, else in seconds (bit 0x02 of 0x212). With start
        // upon temperature alarm set, the mission waits for one.
        public void startNewMission(int sampleRate, int missionStartDelay, bool rolloverEnabled, bool syncClock, bool[] channelEnabled)
        {
            sbyte[] registres = Bouton.Registres;
            bool secondes = sampleRate % 60 != 0;
            Bouton.Ecrire(registres, 0x06, 2, secondes ? sampleRate : sampleRate / 60);
            Bouton.Marquer(registres, 0x12, 0x02, secondes);
            Bouton.Ecrire(registres, 0x16, 3, Math.Max(0, missionStartDelay));
            Bouton.Marquer(registres, 0x13, 0x08, rolloverEnabled);
            Bouton.Marquer(registres, 0x13, 0x01, channelEnabled[0]);
            if (syncClock)
            {
                Bouton.Ecrire(registres, Bouton.HORLOGE, 4, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            }
            Bouton.Marquer(registres, 0x15, 0x10, Bouton.Drapeau(registres, 0x13, 0x10));
            Bouton.Marquer(registres, 0x15, 0x02, true);
        }

        public void stopMission()
        {
            sbyte[] registres = Bouton.Registres;
            Bouton.Marquer(registres, 0x15, 0x02, false);
            Bouton.Marquer(registres, 0x15, 0x10, false);
        }

        public void setStartUponTemperatureAlarmEnable(bool enable, sbyte[] state)
        {
            Bouton.Marquer(state, 0x13, 0x10, enable);
        }

        public void loadMissionResults()
        {
            Bouton bouton = Bouton;
            _resultats = (sbyte[])bouton.Registres.Clone();
            _echantillons = bouton.Journal();
        }

        public void clearMissionResults()
        {
            _resultats = null;
            _echantillons = null;
        }

        public bool isMissionRunning()
        {
            return Bouton.Drapeau(_resultats, 0x15, 0x02);
        }

        public bool isMissionWFTA()
        {
            return Bouton.Drapeau(_resultats, 0x15, 0x10);
        }

        public bool isMissionSUTA()
        {
            return Bouton.Drapeau(_resultats, 0x13, 0x10);
        }

        public bool isMissionRolloverEnabled()
        {
            return Bouton.Drapeau(_resultats, 0x13, 0x08);
        }

        public bool hasMissionRolloverOccurred()
        {
            return getMissionSampleCountTotal(0) > _echantillons.Length;
        }

        public int getMissionSampleCountTotal(int channel)
        {
            return (int)Bouton.Lire(_resultats, 0x20, 3);
        }

        public int getMissionSampleCount(int channel)
        {
            return _echantillons.Length;
        }

        public long getMissionTimeStamp(int channel)
        {
            return Bouton.Lire(_resultats, 0x19, 4) * 1000;
        }

        /// <summary>
        /// Returns one unsigned byte of the temperature log whatever the channel. The 1-Wire API
        /// reads the channel asked for and combines two bytes when the mission logs at 16-bit
        /// resolution.
        /// </summary>
        public int getMissionSampleAsInteger(int channel, long sampleNum)
        {
            return (byte)_echantillons[sampleNum];
        }
        #endregion

        #region "Températures"
        public double getMinTemperature()
        {
            return Bouton.TemperatureMin;
        }

        public double getMaxTemperature()
        {
            return Bouton.TemperatureMax;
        }
        #endregion
    }
}
