// Stand-in for the 1-Wire API's OneWireContainer: a device on the reader, found again by its ROM address at each
// call, so that a call on a button taken off the reader throws as a read error would. It also holds the register
// members that the DS1921G and DS1922 containers share.
using System;
using com.dalsemi.onewire.adapter;
using Simulateur;

namespace com.dalsemi.onewire.container
{
    public class OneWireContainer
    {
        #region "Variables"
        private readonly DSPortAdapter _adapter;
        private readonly string _adresse;

        internal Bouton Bouton
        {
            get { return _adapter.Trouver(_adresse); }
        }
        #endregion

        public OneWireContainer(DSPortAdapter sourceAdapter, string newAddress)
        {
            _adapter = sourceAdapter;
            _adresse = newAddress;
        }

        // A device of no known part is named after its family code, the last two digits of its address.
        public virtual string getName()
        {
            return "Family " + _adresse.Substring(_adresse.Length - 2);
        }

        // The register page, then the 512 bytes of user memory.
        public java.util.Enumeration getMemoryBanks()
        {
            return new java.util.Enumeration(new object[] { new PagedMemoryBank(this, b => b.Registres), new PagedMemoryBank(this, b => b.Memoire) });
        }

        #region "Registres"
        public sbyte[] readDevice()
        {
            return (sbyte[])Bouton.Registres.Clone();
        }

        public void writeDevice(sbyte[] state)
        {
            Array.Copy(state, Bouton.Registres, state.Length);
        }

        public sbyte readByte(int memAddr)
        {
            return Bouton.Registres[memAddr & 0x3F];
        }

        public void writeByte(int memAddr, sbyte byteValue)
        {
            Bouton.Registres[memAddr & 0x3F] = byteValue;
        }

        public bool getFlag(int register, sbyte bitMask)
        {
            return getFlag(register, bitMask, Bouton.Registres);
        }

        public bool getFlag(int register, sbyte bitMask, sbyte[] state)
        {
            return Bouton.Drapeau(state, register & 0x3F, bitMask);
        }

        public void setFlag(int register, sbyte bitMask, bool flagValue, sbyte[] state)
        {
            Bouton.Marquer(state, register & 0x3F, bitMask, flagValue);
        }

        public long getClock(sbyte[] state)
        {
            return Bouton.Lire(state, Bouton.HORLOGE, 4) * 1000;
        }

        public void setClockRunEnable(bool runEnable, sbyte[] state)
        {
            Bouton bouton = Bouton;
            Bouton.Marquer(state, bouton.RegistreHorloge, bouton.BitHorloge, runEnable);
        }

        public void clearMemory()
        {
            Bouton.Effacer();
        }
        #endregion

        #region "Températures"
        public double getTemperature(sbyte[] state)
        {
            return Bouton.LireTemperature(state);
        }

        // Both parts have a low and a high temperature alarm.
        public bool hasTemperatureAlarms()
        {
            return true;
        }

        public double getTemperatureAlarm(int alarmType, sbyte[] state)
        {
            Bouton bouton = Bouton;
            return bouton.Decoder(state[bouton.Seuil(alarmType)]);
        }

        public void setTemperatureAlarm(int alarmType, double alarmValue, sbyte[] state)
        {
            Bouton bouton = Bouton;
            state[bouton.Seuil(alarmType)] = (sbyte)bouton.Coder(alarmValue);
        }
        #endregion
    }
}
