// Stand-in for the 1-Wire API's OneWireContainer21, the DS1921G on the reader: the members that KT20 calls.
using System;
using com.dalsemi.onewire.adapter;
using Simulateur;

namespace com.dalsemi.onewire.container
{
    public class OneWireContainer21 : OneWireContainer
    {
        public OneWireContainer21(DSPortAdapter sourceAdapter, string newAddress) : base(sourceAdapter, newAddress)
        {
        }

        public override string getName()
        {
            return Bouton.Modele;
        }

        #region "Mission"
        // The mission starts with this sample rate, in minutes, once the start delay has run out.
        public void enableMission(int sampleRate)
        {
            sbyte[] registres = Bouton.Registres;
            registres[0x0D] = (sbyte)sampleRate;
            Bouton.Marquer(registres, 0x14, 0x20, true);
        }

        public void disableMission()
        {
            Bouton.Marquer(Bouton.Registres, 0x14, 0x20, false);
        }

        public void setClock(long time, sbyte[] state)
        {
            Bouton.Ecrire(state, Bouton.HORLOGE, 4, time / 1000);
        }

        // The clock alarm is bit 0x01 of the control register 0x20E.
        public void setClockAlarmEnable(bool alarmEnable, sbyte[] state)
        {
            Bouton.Marquer(state, 0x0E, 0x01, alarmEnable);
        }

        public void setMissionStartDelay(int missionStartDelay, sbyte[] state)
        {
            Bouton.Ecrire(state, 0x12, 2, missionStartDelay);
        }

        public int getSampleRate(sbyte[] state)
        {
            return (byte)state[0x0D];
        }

        public int getMissionSamplesCounter(sbyte[] state)
        {
            return (int)Bouton.Lire(state, 0x1A, 3);
        }

        public java.util.Calendar getMissionTimeStamp(sbyte[] state)
        {
            return new java.util.Calendar(Bouton.Lire(state, 0x15, 4) * 1000);
        }

        // Milliseconds from the mission timestamp to the first sample kept, after those that rollover overwrote.
        public long getFirstLogOffset(sbyte[] state)
        {
            return Math.Max(0, getMissionSamplesCounter(state) - Bouton.Capacite) * getSampleRate(state) * 60000L;
        }

        public sbyte[] getTemperatureLog(sbyte[] state)
        {
            return Bouton.Journal();
        }
        #endregion

        #region "Températures"
        public double decodeTemperature(sbyte tempByte)
        {
            return Bouton.Decoder(tempByte);
        }

        public double getPhysicalRangeLowTemperature()
        {
            return Bouton.TemperatureMin;
        }

        public double getPhysicalRangeHighTemperature()
        {
            return Bouton.TemperatureMax;
        }
        #endregion
    }
}
