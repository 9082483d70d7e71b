/*
 * Reads and programs a 1-Wire temperature logger through the com.dalsemi.onewire library and maps
 * its registers onto the campaign model inherited from Kistock. Identifier must run first. It
 * takes an exclusive session on the default adapter, builds a family-21 or family-41 container,
 * checks a four-byte signature on the register page and keeps that page bank in _mem.
 * LireConfiguration then reads the names, comment, unit and offsets from _mem and the mission
 * settings from the container, and DechargerCampagne calls it before decoding the logged samples.
 * EcrireConfiguration stops the current mission, rewrites the same fields, starts a new mission
 * and ends the session through Close.
 */
using System;
using System.IO;
using com.dalsemi.onewire;
using com.dalsemi.onewire.adapter;
using com.dalsemi.onewire.container;
using Produits;
using Protocoles.Norneren;

namespace KT20
{
    /// <summary>
    /// Holds the adapter, container, register bank and device state between calls, so every method
    /// after Identifier relies on the fields that Identifier and LireConfiguration fill in.
    /// </summary>
    public class KT20 : Kistock
    {
        #region "Variables"
        private enum ALARM_FREQUENCY_DS1921
        {
            ONCE_PER_WEEK = 0x10,
            ONCE_PER_DAY = 0x11,
            ONCE_PER_HOUR = 0x13,
            ONCE_PER_MINUTE = 0x17,
            ONCE_PER_SECOND = 0x1F
        }

        /// <summary>
        /// Bit masks for the control register at address 0x20E, used with getFlag and setFlag on
        /// the family-21 container.
        /// </summary>
        private enum CONTROL_REGISTER_BITS_DS1921
        {
            TIMER_ALARM_SEARCH_FLAG = 0x01,
            TEMP_HIGH_SEARCH_FLAG = 0x02,
            TEMP_LOW_SEARCH_FLAG = 0x04,
            ROLLOVER_ENABLE_FLAG = 0x08,
            MISSION_ENABLE_FLAG = 0x10,
            MEMORY_CLEAR_ENABLE_FLAG = 0x40,
            OSCILLATOR_ENABLE_FLAG = unchecked((int)0x80)
        }

        /// <summary>
        /// Bit masks for the status register at address 0x214 on the family-21 container.
        /// </summary>
        private enum STATUS_REGISTER_BITS_DS1921
        {
            TIMER_ALARM_FLAG = 0x01,
            TEMPERATURE_HIGH_FLAG = 0x02,
            TEMPERATURE_LOW_FLAG = 0x04,
            SAMPLE_IN_PROGRESS_FLAG = 0x10,
            MISSION_IN_PROGRESS_FLAG = 0x20,
            MEMORY_CLEARED_FLAG = 0x40,
            TEMP_CORE_BUSY_FLAG = unchecked((int)0x80)
        }

        /// <summary>
        /// Set by Identifier and released only by Close, so the exclusive session stays open across
        /// the calls in between.
        /// </summary>
        private com.dalsemi.onewire.adapter.DSPortAdapter _adapter = null;
        private com.dalsemi.onewire.container.OneWireContainer _container = null;
        /// <summary>
        /// The second memory bank of the container, used as the register page; its page numbers 0
        /// to 7 are the ones read and written throughout.
        /// </summary>
        private com.dalsemi.onewire.container.PagedMemoryBank _mem = null;
        private bool _alarmeActive = false;
        /// <summary>
        /// Device state snapshot from readDevice; getters take it and setters change it in place
        /// until writeDevice commits it, so it is refreshed after page writes.
        /// </summary>
        private sbyte[] _etat = null;
        /// <summary>
        /// Temperature offset in whole degrees, stored on the device in tenths at byte 2 of
        /// register page 7 and taken off the thresholds when they are written.
        /// </summary>
        private byte _offsetActuel = 0;
        /// <summary>
        /// Offset read from byte 0 of page 7; it is added back to the thresholds and to every
        /// downloaded sample.
        /// </summary>
        private byte _offsetCampagne = 0;

        /// <summary>
        /// Imported only so the constructor can preload a native library before any 1-Wire call is
        /// made.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);
        #endregion

        #region "Propriétés"
        public bool AlarmeActive
        {
            get { return _alarmeActive; }
        }

        /// <summary>
        /// Fixed at 100: no battery level is read from the device.
        /// </summary>
        public override int PourcentageBatterie
        {
            get { return 100; }
        }
        #endregion

        #region "Constructeurs et destructeurs"
        /// <summary>
        /// On runtime major version 4 or higher, preloads vjsnativ.dll from the 2.0 framework
        /// folder so the library can find it. The returned handle is not kept.
        /// </summary>
        public KT20()
        {
            if (System.Environment.Version.Major >= 4)
            {
                // The system folder plus "..\Microsoft.NET\Framework\v2.0.50727" climbs one level,
                // for example from C:\Windows\System32 to
                // C:\Windows\Microsoft.NET\Framework\v2.0.50727. GetFullPath then removes the
                // "..".
                string NetPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "..\\Microsoft.NET\\Framework\\v2.0.50727");
                NetPath = Path.GetFullPath(NetPath);
                LoadLibrary(Path.Combine(NetPath, "vjsnativ.dll"));
            }
        }
        #endregion

        #region "Méthodes Publiques"
        /// <summary>
        /// int.MaxValue stands for no battery-life limit being computed.
        /// </summary>
        public override int AutonomiePileEnJour()
        {
            return int.MaxValue;
        }

        /// <summary>
        /// Finds the first matching device, builds its container and checks the signature. On
        /// success it also fills serial number, code, designation, value capacity and password.
        /// Returns KO_Communication when the adapter, search or a page read fails, and
        /// KO_NonCompatible when the signature differs.
        /// </summary>
        public override Resultat Identifier()
        {
            //Initialisation du résultat et des variables
            Resultat resultat = Resultat.OK;
            sbyte[] Buffer = new sbyte[0];
            java.util.Enumeration MemoryBankList = null;
            string Signature = "";

            //Ouverture de la communication
            try
            {
                // Any exception from adapter setup or the search becomes KO_Communication.
                // findFirstDevice returning false does too, and the rest of the method is then
                // skipped.
                _adapter = OneWireAccessProvider.getDefaultAdapter();
                // Limits the search to the three listed family codes, so findFirstDevice only
                // stops on one of them.
                _adapter.targetFamily(
                    new sbyte[]{
                        0x21, // family code for the DS1921
                        0x41, // family code for the DS1922L/T
                        0x28  // family code for the DS28EA00
                        });
                // The exclusive session taken here is ended only by Close, which
                // EcrireConfiguration calls.
                _adapter.beginExclusive(true);
                _adapter.reset();
                _adapter.setSearchAllDevices();
                if (!_adapter.findFirstDevice())
                {
                    resultat = Resultat.KO_Communication;
                }
            }
            catch (Exception)
            {
                resultat = Resultat.KO_Communication;
            }
            if (resultat == Resultat.OK)
            {
                //Communication réalisée
                _code = 112;
                _numSerie = _adapter.getAddressAsString();
                _container = new com.dalsemi.onewire.container.OneWireContainer(_adapter, _numSerie);
                _motDePasse = "";
                // Casting -1 gives a class value outside the named members.
                _codeClasse = (Classe)(-1);

                // A generic container is built first only to read its name. A name containing "21"
                // selects the family-21 container, and any other found device gets the family-41
                // container. The readDevice result is dropped here; LireConfiguration reads the
                // state again.
                if (_container.getName().Contains("21"))
                {
                    _container = new com.dalsemi.onewire.container.OneWireContainer21(_adapter, _numSerie);
                    (_container as com.dalsemi.onewire.container.OneWireContainer21).readDevice();
                }
                else
                {
                    _container = new com.dalsemi.onewire.container.OneWireContainer41(_adapter, _numSerie);
                    (_container as com.dalsemi.onewire.container.OneWireContainer41).readDevice();
                }

                // RecupNomNORNEREN also sets NombreValeursMax. For an unrecognised name it returns
                // "", which does not end in "T", so the code stays 112.
                _designation = RecupNomNORNEREN(_container.getName());
                if (_designation.EndsWith("T"))
                {
                    _code = 113;
                }
                // The first bank is skipped and the second is kept as _mem; all page indices below
                // refer to this second bank.
                MemoryBankList = _container.getMemoryBanks();
                _mem = MemoryBankList.nextElement() as com.dalsemi.onewire.container.PagedMemoryBank; // Memory
                _mem = MemoryBankList.nextElement() as com.dalsemi.onewire.container.PagedMemoryBank; // register page

                Buffer = new sbyte[_mem.getPageLength()];
                if (ReadPageCRC(_mem, 0, false, Buffer, 0))
                {
                    // Bytes come back signed, so negatives are shifted by 256 before becoming
                    // chars; for example -75 becomes 181.
                    for (int k = 0; k < 4; k++)
                    {
                        short value = System.Convert.ToInt16(Buffer[k]);
                        if (value < 0)
                        {
                            value = (short)(256 + value);
                        }
                        Signature = Signature + (char)value;
                    }
                    // Compares the first four bytes of page 0 with the signature that
                    // EcrireConfiguration writes at offset 0. Any other content is
                    // KO_NonCompatible.
                    if (Signature == new string(new char[] { (char)0x4B, (char)0x49, (char)0x4D, (char)0x4F }))
                    {
                        // The password is the first 5 bytes of page 6, read into the same buffer,
                        // which now holds page 6.
                        if (ReadPageCRC(_mem, 6, false, Buffer, 0))
                        {
                            for (int k = 0; k < 5; k++)
                            {
                                short value = System.Convert.ToInt16(Buffer[k]);
                                if (value < 0)
                                {
                                    value = (short)(256 + value);
                                }
                                _motDePasse = _motDePasse + (char)value;
                            }
                        }
                        else
                        {
                            resultat = Resultat.KO_Communication;
                        }
                    }
                    else
                    {
                        resultat = Resultat.KO_NonCompatible;
                    }
                }
                else
                {
                    resultat = Resultat.KO_Communication;
                }
                // Runs whenever the connection succeeded, even if a later page check failed.
                _afficheur = false;
            }
            return resultat;
        }

        /// <summary>
        /// Needs Identifier to have set _mem and _container first. Rebuilds the single channel from
        /// register pages 1 to 7 and then fills state, thresholds, interval, point count, start and
        /// stop conditions from the container. Any failed page read returns KO_Communication at
        /// once, leaving the campaign partly filled.
        /// </summary>
        public override Resultat LireConfiguration()
        {
            Resultat resultat = Resultat.OK;
            sbyte[] Buffer = new sbyte[0];
            sbyte[] Buffer2 = new sbyte[0];
            Campagnes.Voie Voie = new Campagnes.Voie();
            string sBuffer = "";

            Buffer = new sbyte[_mem.getPageLength()];
            Buffer2 = new sbyte[_mem.getPageLength()];

            //Lit le nom de la campagne
            _campagne.NumeroSerieAppareil = _numSerie;
            _campagne.Nom = "";
            // With 32-byte pages, page 1 starts at byte 32, where EcrireConfiguration writes the
            // 20-byte name; the resize drops the rest of the page.
            if (ReadPageCRC(_mem, 1, false, Buffer2, 0))
            {
                System.Array.Resize<sbyte>(ref Buffer2, 20);
                for (int k = 0; k < Buffer2.Length; k++)
                {
                    short value = System.Convert.ToInt16(Buffer2[k]);
                    if (value < 0)
                    {
                        value = (short)(256 + value);
                    }
                    _campagne.Nom += (char)value;
                }
            }
            else
            {
                return Resultat.KO_Communication;
            }

            //Lit les infos de la campagne
            _campagne.Commentaire = "";
            _campagne.Voies.Clear();

            // Pages 2 to 5 are joined. With 32-byte pages that gives 128 chars starting at byte
            // 64: chars 0-99 are the comment (bytes 64-163), 100-114 the channel name (164-178)
            // and 115 the unit byte (179). Substring(100, 15) and sBuffer[115] need at least 116
            // chars.
            for (int i = 2; i < 6; i++)
            {
                if (ReadPageCRC(_mem, i, false, Buffer, 0))
                {
                    for (int k = 0; k < Buffer.Length; k++)
                    {
                        short value = System.Convert.ToInt16(Buffer[k]);
                        if (value < 0)
                        {
                            value = (short)(256 + value);
                        }
                        sBuffer += (char)value;
                    }
                }
                else
                {
                    return Resultat.KO_Communication;
                }
            }

            _campagne.Commentaire = sBuffer.Substring(0, 100);
            Voie.Nom = sBuffer.Substring(100, 15);

            //On retire les ?? à la fin des chaines
            _campagne.Nom = _campagne.Nom.Replace("\0", "");
            _campagne.Commentaire = _campagne.Commentaire.Replace("\0", "");
            Voie.Nom = Voie.Nom.Replace("\0", "");

            Voie.Enregistrer = true;
            Voie.NumeroVoie = 1;
            Voie.CodeSonde = base.Code;
            Voie.CodeAppareil = base.Code;

            // EcrireConfiguration writes 0x48 for Fahrenheit and 0x47 otherwise, so any byte other
            // than 72 reads as Celsius.
            if (sBuffer[115] == 72) //"H"
            {
                Voie.Unite.Code = Protocoles.Norneren.Module.Unites.DEGRE_FAHRENHEIT;
                Voie.Unite.NbDecimales = 1;
            }
            else
            {
                Voie.Unite.Code = Protocoles.Norneren.Module.Unites.DEGRE_CELSIUS;
                Voie.Unite.NbDecimales = 1;
            }

            // The unit used for editing starts out equal to the stored unit, with one decimal.
            Voie.UniteModifier.Code = Voie.Unite.Code;
            Voie.UniteModifier.NbDecimales = 1;

            //Lecture de l'offset
            if (ReadPageCRC(_mem, 7, false, Buffer, 0))
            {
                // Stored in tenths and divided with integer division, so a raw 25 gives 2 and
                // fractions are lost. A negative stored byte makes Convert.ToByte throw
                // OverflowException.
                _offsetCampagne = System.Convert.ToByte(Buffer[0] / 10);
                _offsetActuel = System.Convert.ToByte(Buffer[2] / 10);
            }
            else
            {
                return Resultat.KO_Communication;
            }

            _campagne.Voies.Add(Voie);

            // Lit les valeurs de la campagne
            if (_container is com.dalsemi.onewire.container.OneWireContainer41)
            {
                // The state is read again, then loadMissionResults loads the mission data that
                // isMissionRunning, the sample counts and the timestamps below read.
                com.dalsemi.onewire.container.OneWireContainer41 _Container41 = _container as com.dalsemi.onewire.container.OneWireContainer41;
                _etat = _Container41.readDevice();
                _Container41.loadMissionResults(); // Missions results are the status, the enabled alarms and the rollover status

                // A running mission that isMissionWFTA reports maps to PRET, other running
                // missions to EN_COURS, and a stopped one to ARRETE. A zero point count later
                // forces PRET.
                if (_Container41.isMissionRunning())
                {
                    if (_Container41.isMissionWFTA())
                    {
                        _campagne.Etat = Protocoles.Norneren.Module_Kistock2015.EtatCampagne.PRET;
                    }
                    else
                    {
                        _campagne.Etat = Protocoles.Norneren.Module_Kistock2015.EtatCampagne.EN_COURS;
                    }
                }
                else
                {
                    _campagne.Etat = Protocoles.Norneren.Module_Kistock2015.EtatCampagne.ARRETE;
                }

                bool alarmEnabled = false;
                if (_Container41.hasTemperatureAlarms()) // The DS1922L contains 2 threshold. Look it we have a temperature alarmes
                {
                    // Bits 0x01 and 0x02 of register 0x210 are the low and high alarm enables, as
                    // EcrireConfiguration writes them. Either one turns on both thresholds.
                    if (_Container41.getFlag(0x210, 0x01)) // Low temperature alarm enabled.
                        alarmEnabled = true;

                    // Either enable bit sets the same flag, and that flag drives both thresholds,
                    // so the two cannot be reported apart.
                    if (!alarmEnabled)
                        if (_Container41.getFlag(0x210, 0x02)) // High temperature alarm enabled.
                            alarmEnabled = true;
                }

                _alarmeActive = alarmEnabled;
                Voie.SeuilHaut.Activer = alarmEnabled;
                Voie.SeuilBas.Activer = alarmEnabled;
                Voie.SeuilHaut.Valeur = System.Convert.ToSingle(Owc41GetTemperatureAlarm(_Container41, 1, _etat));
                Voie.SeuilBas.Valeur = System.Convert.ToSingle(Owc41GetTemperatureAlarm(_Container41, 0, _etat));
                // Dividing by 5, rounding to one decimal and multiplying by 5 snaps to steps of
                // 0.5: 23.37 / 5 = 4.674, which rounds to 4.7 and gives 23.5.
                float valf = System.Convert.ToSingle(Math.Round((Voie.SeuilHaut.Valeur / 5f), 1));
                Voie.SeuilHaut.Valeur = valf * 5f;
                valf = System.Convert.ToSingle(Math.Round((Voie.SeuilBas.Valeur / 5f), 1));
                Voie.SeuilBas.Valeur = valf * 5f;

                int intervalLowByte;
                int intervalHighByte;
                // The interval is a little-endian 16-bit value at 0x206-0x207, and signed bytes
                // are lifted into 0-255 first. For example, low -56 becomes 200; with a high byte
                // of 1 the value is 200 + 256 = 456.
                intervalLowByte = Owc41ReadByte(_Container41, 0x206);
                intervalHighByte = Owc41ReadByte(_Container41, 0x207);
                if (intervalLowByte < 0)
                    intervalLowByte = 256 + intervalLowByte;
                if (intervalHighByte < 0)
                    intervalHighByte = 256 + intervalHighByte;

                // Bit 0x02 at 0x212 selects seconds. Otherwise the value is in minutes and is
                // multiplied by 60, so 5 becomes 300 s. The measurement interval is always set
                // equal to the recording interval.
                if (_Container41.getFlag(0x212, 0x02)) // Interval in seconds
                {
                    _campagne.IntervalleEnregistrement = intervalLowByte + 256 * intervalHighByte;
                    _campagne.IntervalleMesure = _campagne.IntervalleEnregistrement;
                }
                else
                {
                    _campagne.IntervalleEnregistrement = (intervalLowByte + 256 * intervalHighByte) * 60; // LireIntervalleMesure() retourne des minutes
                    _campagne.IntervalleMesure = _campagne.IntervalleEnregistrement;
                }

                Voie.CodeSonde = base.Code;
                // The count is capped at NombreValeursMax, set by RecupNomNORNEREN during
                // Identifier, so the value array never exceeds device capacity.
                _campagne.NbPoints = Convert.ToUInt32(Math.Min(_campagne.NombreValeursMax, _Container41.getMissionSampleCount(0)));
                if (_campagne.NbPoints == 0)
                {
                    _campagne.Etat = Protocoles.Norneren.Module_Kistock2015.EtatCampagne.PRET;
                }

                _campagne.MethodeEnregistrement = Protocoles.Norneren.Module_Kistock2015.ModeEnregistrement.FIXE;

                _campagne.ConditionDepart = Protocoles.Norneren.Module_Kistock2015.ConditionDepart.BOUTON;
                // The device clock is in milliseconds since 1970-01-01 and is used only to
                // schedule a delayed start below.
                DateTime origineKT20 = new DateTime(1970, 1, 1).AddMilliseconds(_Container41.getClock(_etat));

                int delayC = 0, delayD = 0, missionStartDelay = 0;
                // The start delay is a 24-bit little-endian count at 0x216-0x218. For example
                // bytes 16, 1, 0 give 0*65536 + 1*256 + 16 = 272 minutes.
                delayC = Owc41ReadByte(_Container41, 0x216);
                delayD = Owc41ReadByte(_Container41, 0x217);
                missionStartDelay = Owc41ReadByte(_Container41, 0x218);
                if (delayC < 0)
                {
                    delayC = 256 + delayC;
                }
                if (delayD < 0)
                {
                    delayD = 256 + delayD;
                }
                if (missionStartDelay < 0)
                {
                    missionStartDelay = 256 + missionStartDelay;
                }
                missionStartDelay = missionStartDelay * 65536 + delayD * 256 + delayC;

                if (_campagne.NbPoints != 0)
                {
                    //je rajoute la ligne qui en cas de création depuis un appareil il faut transformer la valeur UTC en valeur locale
                    _campagne.DateDepart = new DateTime(1970, 1, 1).AddMilliseconds(_Container41.getMissionTimeStamp(0)).ToLocalTime();
                }

                //Démarrage sur alarme de température (SUTA)
                if (_Container41.isMissionSUTA())
                {
                    _campagne.ConditionDepart = Protocoles.Norneren.Module_Kistock2015.ConditionDepart.ALARME;
                }
                else
                {
                    //Aucun point enregistré et délai de démarrage non nul : démarrage programmé
                    if (_campagne.NbPoints == 0 && missionStartDelay != 0)
                    {
                        //Lecture - si l'heure programmée de démarrage est disponible
                        _campagne.ConditionDepart = Protocoles.Norneren.Module_Kistock2015.ConditionDepart.DATE_HEURE;
                        // With the device clock at 10:00 local time and a 272-minute delay, the
                        // reported start is 14:32.
                        _campagne.DateDepart = origineKT20.ToLocalTime().AddMinutes(missionStartDelay); // in minutes
                    }
                }

                if (_Container41.isMissionRolloverEnabled())
                {
                    _campagne.ConditionArret = Protocoles.Norneren.Module_Kistock2015.ConditionArret.ECRASEMENT_DONNEES;
                    // Example: 10000 samples taken in total, 8192 kept and a 60 s interval move
                    // DateDepart forward by (10000 - 8192) * 60 = 108480 s, about 30.1 hours.
                    if (_Container41.hasMissionRolloverOccurred())
                    {
                        //La date de départ dois corresponde au premier point datée non ecrasé. Comme il y a eu un rollover, on se décalle donc de NbPointsTotal - NombrevaleursMax pour arriver au 1er point non ecrasé                             
                        _campagne.DateDepart = _campagne.DateDepart.ToLocalTime().AddSeconds((_Container41.getMissionSampleCountTotal(0) - _campagne.NbPoints) * _campagne.IntervalleEnregistrement);
                    }
                }
                else
                {
                    _campagne.ConditionArret = Protocoles.Norneren.Module_Kistock2015.ConditionArret.MANUELLE;
                }
            }
            else if (_container is com.dalsemi.onewire.container.OneWireContainer21)
            {
                // Family-21 branch: every value here comes from the snapshot in _etat or from
                // direct register reads.
                com.dalsemi.onewire.container.OneWireContainer21 _Container21 = _container as com.dalsemi.onewire.container.OneWireContainer21;
                _etat = _Container21.readDevice();
                DateTime origineKT20 = new DateTime(1970, 1, 1).AddMilliseconds(_Container21.getClock(_etat));

                // The sample rate is in minutes, with negatives lifted into 0-255; a rate of 10
                // gives a 600 s recording interval.
                int MissionSampleRate = _Container21.getSampleRate(_etat);
                if (MissionSampleRate < 0) MissionSampleRate = 256 + MissionSampleRate;
                _campagne.IntervalleEnregistrement = MissionSampleRate * 60; // LireIntervalleMesure() retourne des minutes

                Voie.CodeSonde = base.Code;
                _campagne.NbPoints = Convert.ToUInt32(Math.Min(_campagne.NombreValeursMax, _Container21.getMissionSamplesCounter(_etat)));
                _campagne.MethodeEnregistrement = Protocoles.Norneren.Module_Kistock2015.ModeEnregistrement.FIXE;
                _campagne.ConditionDepart = Protocoles.Norneren.Module_Kistock2015.ConditionDepart.BOUTON;
                // The mission-in-progress status bit decides EN_COURS or ARRETE, and a zero point
                // count then overrides either with PRET.
                if (_Container21.getFlag(0x214, (sbyte)STATUS_REGISTER_BITS_DS1921.MISSION_IN_PROGRESS_FLAG, _etat))
                {
                    _campagne.Etat = Protocoles.Norneren.Module_Kistock2015.EtatCampagne.EN_COURS;
                }
                else
                {
                    _campagne.Etat = Protocoles.Norneren.Module_Kistock2015.EtatCampagne.ARRETE;
                }

                if (_campagne.NbPoints == 0)
                {
                    _campagne.Etat = Protocoles.Norneren.Module_Kistock2015.EtatCampagne.PRET;
                }

                if (_campagne.NbPoints != 0)
                {
                    //je rajoute la ligne qui en cas de création depuis un appareil il faut transformer la valeur UTC en valeur locale
                    java.util.Calendar DebutEnregistrement = _Container21.getMissionTimeStamp(_etat);
                    _campagne.DateDepart = new DateTime(1970, 1, 1).AddMilliseconds(DebutEnregistrement.getTimeInMillis()).ToLocalTime();
                }

                // The rollover enable bit of the control register decides between overwriting and
                // manual stop.
                if (_Container21.getFlag(0x20E, (sbyte)CONTROL_REGISTER_BITS_DS1921.ROLLOVER_ENABLE_FLAG, _etat))
                {
                    _campagne.ConditionArret = Protocoles.Norneren.Module_Kistock2015.ConditionArret.ECRASEMENT_DONNEES;
                }
                else
                {
                    _campagne.ConditionArret = Protocoles.Norneren.Module_Kistock2015.ConditionArret.MANUELLE;
                }

                int delayC, delayD;
                // A 16-bit little-endian delay at 0x212-0x213 in minutes, reused in delayD. Bytes
                // 30 and 0 give 30, and one minute is added, so the start is reported 31 minutes
                // after the device clock.
                delayC = _Container21.readByte(0x212);
                delayD = _Container21.readByte(0x213);
                if (delayC < 0) delayC = 256 + delayC;
                if (delayD < 0) delayD = 256 + delayD;
                delayD = delayD * 256 + delayC;
                // Only a campaign with no samples and a nonzero delay is shown as a scheduled
                // start.
                if (_campagne.NbPoints == 0 && delayD != 0)
                {
                    _campagne.ConditionDepart = Protocoles.Norneren.Module_Kistock2015.ConditionDepart.DATE_HEURE;
                    //je rajoute la ligne qui en cas de création depuis un appareil il faut transformer la valeur UTC en valeur locale
                    _campagne.DateDepart = origineKT20.ToLocalTime().AddMinutes(delayD + 1);
                }

                _alarmeActive = false;
                // Either search-enable bit turns the alarm on; both thresholds then share the one
                // flag.
                if (_Container21.hasTemperatureAlarms())
                {
                    if (_Container21.getFlag(0x20E, (sbyte)CONTROL_REGISTER_BITS_DS1921.TEMP_LOW_SEARCH_FLAG))
                    {
                        _alarmeActive = true;
                        if (_Container21.getFlag(0x214, (sbyte)STATUS_REGISTER_BITS_DS1921.TEMPERATURE_LOW_FLAG))
                        {
                        }

                    }
                    if (_Container21.getFlag(0x20E, (sbyte)CONTROL_REGISTER_BITS_DS1921.TEMP_HIGH_SEARCH_FLAG))
                    {
                        _alarmeActive = true;
                        if (_Container21.getFlag(0x214, (sbyte)STATUS_REGISTER_BITS_DS1921.TEMPERATURE_HIGH_FLAG))
                        {
                        }
                    }
                }
                else
                {
                    _alarmeActive = false;
                }

                Voie.SeuilBas.Activer = _alarmeActive;
                Voie.SeuilHaut.Activer = _alarmeActive;
                // Alarm type 0 is the low threshold and 1 the high one, as they are written.
                Voie.SeuilBas.Valeur = System.Convert.ToSingle(_Container21.getTemperatureAlarm(0, _etat));
                Voie.SeuilHaut.Valeur = System.Convert.ToSingle(_Container21.getTemperatureAlarm(1, _etat));
                // Same 0.5-step rounding as the family-41 branch: 18.2 / 5 = 3.64, which rounds to
                // 3.6 and gives 18.0.
                float valf = System.Convert.ToSingle(Math.Round((Voie.SeuilHaut.Valeur / 5f), 1));
                Voie.SeuilHaut.Valeur = valf * 5f;
                valf = System.Convert.ToSingle(Math.Round((Voie.SeuilBas.Valeur / 5f), 1));
                Voie.SeuilBas.Valeur = valf * 5f;
            }

            // The offset taken off the thresholds when they were written is added back.
            base.Campagne.Voies[0].SeuilBas.Valeur += _offsetCampagne;
            base.Campagne.Voies[0].SeuilHaut.Valeur += _offsetCampagne;

            // Thresholds are held in Celsius on the device. They are converted after the offset is
            // added back, so the offset itself is in Celsius degrees.
            if (base.Campagne.Voies[0].Unite.Code == Protocoles.Norneren.Module.Unites.DEGRE_FAHRENHEIT)
            {
                Campagnes.Conversion convert = new Campagnes.Conversion(new Campagnes.Unite(Protocoles.Norneren.Module.Unites.DEGRE_CELSIUS), base.Campagne.Voies[0].Unite);
                base.Campagne.Voies[0].SeuilBas.Valeur = convert.ConvertirValeur(base.Campagne.Voies[0].SeuilBas.Valeur);
                base.Campagne.Voies[0].SeuilHaut.Valeur = convert.ConvertirValeur(base.Campagne.Voies[0].SeuilHaut.Valeur);
            }
            return resultat;
        }

        /// <summary>
        /// Needs Identifier first and at least one channel. Converts the campaign thresholds to
        /// Celsius in place, so after the call they hold Celsius values even for a Fahrenheit
        /// channel. It stops and clears the device, rewrites signature, name, comment, channel
        /// name, unit and offset in the register page, programs thresholds and start settings,
        /// starts a new mission and ends the session. Exceptions from the library are not caught
        /// here.
        /// </summary>
        public override Resultat EcrireConfiguration()
        {
            Resultat resultat = Resultat.OK;
            java.util.Enumeration MemoryBankList = null;
            com.dalsemi.onewire.container.PagedMemoryBank Mem = null;
            sbyte[] pageData = new sbyte[0];

            if (base.Campagne.Voies[0].Unite.Code == Protocoles.Norneren.Module.Unites.DEGRE_FAHRENHEIT)
            {
                Campagnes.Conversion convert = new Campagnes.Conversion(new Campagnes.Unite(Protocoles.Norneren.Module.Unites.DEGRE_FAHRENHEIT), new Campagnes.Unite(Protocoles.Norneren.Module.Unites.DEGRE_CELSIUS));
                base.Campagne.Voies[0].SeuilBas.Valeur = convert.ConvertirValeur(base.Campagne.Voies[0].SeuilBas.Valeur);
                base.Campagne.Voies[0].SeuilHaut.Valeur = convert.ConvertirValeur(base.Campagne.Voies[0].SeuilHaut.Valeur);
            }

            if (_container is com.dalsemi.onewire.container.OneWireContainer41)
            {
                com.dalsemi.onewire.container.OneWireContainer41 _Container41 = _container as com.dalsemi.onewire.container.OneWireContainer41;
                // The mission is stopped and memory cleared before the register page is written,
                // so old samples never mix with the new settings.
                _Container41.stopMission();
                _Container41.clearMemory(); // Clear previously acquired data
                _Container41.clearMissionResults();

                MemoryBankList = _container.getMemoryBanks();
                Mem = MemoryBankList.nextElement() as com.dalsemi.onewire.container.PagedMemoryBank; // Memory
                Mem = MemoryBankList.nextElement() as com.dalsemi.onewire.container.PagedMemoryBank; // register page

                // The same four signature bytes that Identifier checks at offset 0.
                pageData = new sbyte[4];
                pageData[0] = 0x4b;
                pageData[1] = 0x49;
                pageData[2] = 0x4D;
                pageData[3] = 0x4F;
                Mem.write(0, pageData, 0, pageData.Length);

                // Fixed 20-byte field: longer names are cut, shorter ones are padded with zeros,
                // and each char is cast to sbyte, so only its low 8 bits are kept.
                pageData = new sbyte[20];
                for (int k = 0; k < pageData.Length; k++)
                {
                    if (k < _campagne.Nom.Length)  // Write Device Name
                    {
                        pageData[k] = (sbyte)_campagne.Nom[k];
                    }
                }
                Mem.write(32, pageData, 0, pageData.Length); // Device Name is here: 0x20 to 0x33

                // Fixed 100-byte field, cut and zero-padded like the name.
                pageData = new sbyte[100];
                for (int k = 0; k < pageData.Length; k++)
                {
                    if (k < _campagne.Commentaire.Length)  // Write Comment
                    {
                        pageData[k] = (sbyte)_campagne.Commentaire[k];
                    }
                }
                Mem.write(64, pageData, 0, pageData.Length); // comment is here: 0x40 to 0xA3

                // Only the first 15 bytes carry the channel name; byte 15 is kept for the unit
                // code that LireConfiguration reads as char 115.
                pageData = new sbyte[16];
                for (int k = 0; k < pageData.Length - 1; k++)
                {
                    if (k < _campagne.Voies[0].Nom.Length)  // Write voie name
                    {
                        pageData[k] = (sbyte)_campagne.Voies[0].Nom[k];
                    }
                }
                if (_campagne.Voies[0].Unite.Code == Protocoles.Norneren.Module.Unites.DEGRE_FAHRENHEIT)
                {
                    pageData[15] = 0x48; //C:0x47 F:0x48
                }
                else
                {
                    pageData[15] = 0x47;
                }
                Mem.write(164, pageData, 0, pageData.Length); // Channel name is here: 0xA4 to 0xB3

                //Écriture de l'offset
                pageData = new sbyte[4];
                pageData[0] = System.Convert.ToSByte(_offsetActuel * 10);
                pageData[2] = System.Convert.ToSByte(_offsetActuel * 10);
                Mem.write(224, pageData, 0, pageData.Length); // Temperature Offsets = 0x0E0
                // State is read again after the page writes so the flag and alarm changes below
                // start from current device contents.
                _etat = _Container41.readDevice();
                _Container41.setFlag(0x13, 0x04, false, _etat);

                // The offset is removed and 0.25 added before the threshold is stored. For
                // example, a 10.0 low threshold with offset 2 is stored as 8.25.
                double targLow = _campagne.Voies[0].SeuilBas.Valeur - _offsetActuel + 0.25;
                _Container41.setTemperatureAlarm(0, targLow, _etat);
                _Container41.setFlag(0x210, 0x01, _campagne.Voies[0].SeuilBas.Activer, _etat); // Enable low temperature alarm
                double targHigh = _campagne.Voies[0].SeuilHaut.Valeur - _offsetActuel + 0.25;
                _Container41.setTemperatureAlarm(1, targHigh, _etat);
                _Container41.setFlag(0x210, 0x02, _campagne.Voies[0].SeuilHaut.Activer, _etat); // Enable high temperature alarm

                // Start on alarm is enabled only when the start condition is ALARME and the low
                // threshold is active.
                bool startUponTemperatureAlarm = false;
                if (_campagne.ConditionDepart == Protocoles.Norneren.Module_Kistock2015.ConditionDepart.ALARME)
                {
                    if (_campagne.Voies[0].SeuilBas.Activer)
                    {
                        startUponTemperatureAlarm = true;
                    }
                }
                _Container41.setStartUponTemperatureAlarmEnable(startUponTemperatureAlarm, _etat);
                _Container41.setClockRunEnable(true, _etat);
                // Commits the alarms, start-on-alarm and clock settings before the mission is
                // started.
                _Container41.writeDevice(_etat);

                int missionStartDelay = 0;
                bool preTestEnabled = false;
                bool[] v_mission = new bool[2] { true, false };

                // Minutes until DateDepart, rounded to the nearest minute: 90.6 minutes ahead
                // gives 91. Other start conditions keep 0.
                if (_campagne.ConditionDepart == Protocoles.Norneren.Module_Kistock2015.ConditionDepart.DATE_HEURE)
                {
                    missionStartDelay = Convert.ToInt32((_campagne.DateDepart - DateTime.Now).TotalMinutes);
                }

                // The third startNewMission argument is true only for the overwrite stop
                // condition.
                if (_campagne.ConditionArret == Protocoles.Norneren.Module_Kistock2015.ConditionArret.ECRASEMENT_DONNEES)
                {
                    preTestEnabled = true;
                }

                Utilisateurs.Evenement.AjouterEvenement(base.Designation + " - " + base.NumeroSerie, Utilisateurs.Evenement.TypesSources.PROGRAMME, Utilisateurs.Evenement.TypesEvenements.NORNEREN_KISTOCK_PARAMETRAGE_ENVOYE, base.Designation + " - " + base.NumeroSerie);
                // The interval is passed in seconds. Of the two channel flags, only the first is
                // enabled.
                _Container41.startNewMission(_campagne.IntervalleEnregistrement, missionStartDelay, preTestEnabled, true, v_mission);
            }
            else if (_container is com.dalsemi.onewire.container.OneWireContainer21)
            {
                // Family-21 branch: same page layout as above, but the mission is programmed
                // through register setters and enableMission.
                com.dalsemi.onewire.container.OneWireContainer21 _Container21 = _container as com.dalsemi.onewire.container.OneWireContainer21;
                _Container21.disableMission();
                _Container21.clearMemory(); // Clear previously acquired data

                _etat = _Container21.readDevice();
                // Writes 0xC0 to the status register, so of the listed status bits only the two
                // top ones are set.
                _Container21.writeByte(0x214, unchecked((sbyte)0xC0));

                MemoryBankList = _container.getMemoryBanks();
                Mem = MemoryBankList.nextElement() as com.dalsemi.onewire.container.PagedMemoryBank; // Memory
                Mem = MemoryBankList.nextElement() as com.dalsemi.onewire.container.PagedMemoryBank; // register page

                pageData = new sbyte[4];
                pageData[0] = 0x4b;
                pageData[1] = 0x49;
                pageData[2] = 0x4D;
                pageData[3] = 0x4F;
                Mem.write(0, pageData, 0, pageData.Length);

                pageData = new sbyte[20];
                for (int k = 0; k < pageData.Length; k++)
                {
                    if (k < _campagne.Nom.Length)  // Write Device Name
                    {
                        pageData[k] = (sbyte)_campagne.Nom[k];
                    }
                }
                Mem.write(32, pageData, 0, pageData.Length); // Device Name is here: 0x20 to 0x33

                pageData = new sbyte[100];
                for (int k = 0; k < pageData.Length; k++)
                {
                    if (k < _campagne.Commentaire.Length)  // Write Comment
                    {
                        pageData[k] = (sbyte)_campagne.Commentaire[k];
                    }
                }
                Mem.write(64, pageData, 0, pageData.Length); // comment is here: 0x40 to 0xA3

                pageData = new sbyte[16];
                for (int k = 0; k < pageData.Length - 1; k++)
                {
                    if (k < _campagne.Voies[0].Nom.Length)  // Write voie name
                    {
                        pageData[k] = (sbyte)_campagne.Voies[0].Nom[k];
                    }
                }
                if (_campagne.Voies[0].Unite.Code == Protocoles.Norneren.Module.Unites.DEGRE_FAHRENHEIT)
                {
                    pageData[15] = 0x48; //C:0x47 F:0x48
                }
                else
                {
                    pageData[15] = 0x47;
                }
                Mem.write(164, pageData, 0, pageData.Length); // Channel name is here: 0xA4 to 0xB3

                //Écriture de l'offset
                pageData = new sbyte[4];
                pageData[0] = System.Convert.ToSByte(_offsetActuel * 10);
                pageData[2] = System.Convert.ToSByte(_offsetActuel * 10);
                Mem.write(224, pageData, 0, pageData.Length); // Temperature Offsets = 0x0E0

                // State is read again after the page writes, then changed and committed by
                // writeDevice.
                _etat = _Container21.readDevice();
                // The rollover enable is set only for the overwrite stop condition.
                _Container21.setFlag(0x20E, (sbyte)CONTROL_REGISTER_BITS_DS1921.ROLLOVER_ENABLE_FLAG, _campagne.ConditionArret == Protocoles.Norneren.Module_Kistock2015.ConditionArret.ECRASEMENT_DONNEES, _etat);

                // Here only the offset is subtracted, without the 0.25 used for the other
                // container; the pending high and low status flags are cleared.
                _Container21.setTemperatureAlarm(1, _campagne.Voies[0].SeuilHaut.Valeur - _offsetActuel, _etat);
                _Container21.setFlag(0x20E, (sbyte)CONTROL_REGISTER_BITS_DS1921.TEMP_HIGH_SEARCH_FLAG, _campagne.Voies[0].SeuilHaut.Activer, _etat);
                _Container21.setFlag(0x214, (sbyte)STATUS_REGISTER_BITS_DS1921.TEMPERATURE_HIGH_FLAG, false, _etat); //TemperatureHighFlag = 0x2;

                _Container21.setTemperatureAlarm(0, _campagne.Voies[0].SeuilBas.Valeur - _offsetActuel, _etat);
                _Container21.setFlag(0x20E, (sbyte)CONTROL_REGISTER_BITS_DS1921.TEMP_LOW_SEARCH_FLAG, _campagne.Voies[0].SeuilBas.Activer, _etat);
                _Container21.setFlag(0x214, (sbyte)STATUS_REGISTER_BITS_DS1921.TEMPERATURE_LOW_FLAG, false, _etat); //TemperatureLowFlag = 0x4;

                // Sets the device clock to the current UTC time in milliseconds since 1970-01-01,
                // which LireConfiguration later turns back into local time.
                _Container21.setClock(Convert.ToInt64((DateTime.Now.ToUniversalTime()).Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds), _etat);
                if (_campagne.ConditionDepart == Protocoles.Norneren.Module_Kistock2015.ConditionDepart.DATE_HEURE)
                {
                    // Minutes until the start, clamped at 0 so a past DateDepart starts at once.
                    int missionStartDelay = Math.Max(0, Convert.ToInt32((_campagne.DateDepart - DateTime.Now).TotalMinutes));
                    _Container21.setMissionStartDelay(missionStartDelay, _etat);
                }
                _Container21.setClockRunEnable(true, _etat);
                _Container21.setClockAlarmEnable(false, _etat);
                _Container21.writeDevice(_etat);

                // Integer division turns seconds into minutes: 90 s gives 1, and anything below 60
                // gives 0.
                int sampleRate = _campagne.IntervalleEnregistrement / 60;
                _Container21.enableMission(sampleRate);
            }
            // Ends the exclusive session that Identifier opened.
            Close();
            return resultat;
        }

        /// <summary>
        /// Runs LireConfiguration, copies device identity into the campaign and, only when reading
        /// succeeded, fills one point per sample. Timestamps are DateDepart plus i times the
        /// recording interval, and an OK result is logged as an event.
        /// </summary>
        public override Resultat DechargerCampagne(Protocoles.Norneren.Procedures.Avancement mMethodeAvancement)
        {
            Resultat resultat = Resultat.OK;

            // The identity fields below are set even when this read fails.
            resultat = LireConfiguration();
            _campagne.CodeAppareil = base.Code;
            _campagne.DesignationAppareil = base.Designation;
            _campagne.NumeroSerieAppareil = base.NumeroSerie;
            _campagne.VersionAppareil = base.Version;
            _campagne.ModeAffichage = Protocoles.Norneren.Module_Kistock2015.ModeAffichage.COURB_T_O;

            if (resultat == Resultat.OK)
            {
                if (_container is com.dalsemi.onewire.container.OneWireContainer41)
                {
                    com.dalsemi.onewire.container.OneWireContainer41 _Container41 = _container as com.dalsemi.onewire.container.OneWireContainer41;
                    // The range limits are used both to decode samples and to clamp them.
                    float minTemperature = System.Convert.ToSingle(_Container41.getMinTemperature());
                    float maxTemperature = System.Convert.ToSingle(_Container41.getMaxTemperature());

                    _etat = _Container41.readDevice();

                    _campagne.Voies[0].Valeurs = new Campagnes.Point[(int)_campagne.NbPoints];
                    for (int i = 0; i < _campagne.NbPoints; i++)
                    {
                        int value = 0;
                        Campagnes.Point Pt = new Campagnes.Point();
                        // Samples are 8-bit codes of 0.5 °C steps above min - 1. With a minimum of
                        // -10, code 60 and offset 2, the result is -10 - 1 + 30 + 2 = 21.
                        value = _Container41.getMissionSampleAsInteger(0, i);
                        if (value < 0) value = value + 256;
                        Pt.Valeur = minTemperature - 1 + 0.5f * value + _offsetCampagne;
                        // Results outside the range, for example from a large offset, are clamped
                        // to the range limits.
                        if (Pt.Valeur > maxTemperature)
                        {
                            Pt.Valeur = maxTemperature;
                        }
                        else if (Pt.Valeur < minTemperature)
                        {
                            Pt.Valeur = minTemperature;
                        }
                        // Decoded values are Celsius; each is converted only for a Fahrenheit
                        // channel.
                        if (_campagne.Voies[0].Unite.Code == Protocoles.Norneren.Module.Unites.DEGRE_FAHRENHEIT)
                        {
                            Campagnes.Conversion convert = new Campagnes.Conversion(new Campagnes.Unite(Protocoles.Norneren.Module.Unites.DEGRE_CELSIUS), _campagne.Voies[0].Unite);
                            Pt.Valeur = convert.ConvertirValeur(Pt.Valeur);
                        }
                        Pt.DateHeure = _campagne.DateDepart.AddSeconds(i * _campagne.IntervalleEnregistrement);
                        _campagne.Voies[0].Valeurs[i] = Pt;
                    }
                }
                else if (_container is com.dalsemi.onewire.container.OneWireContainer21)
                {
                    com.dalsemi.onewire.container.OneWireContainer21 _Container21 = _container as com.dalsemi.onewire.container.OneWireContainer21;
                    _etat = _Container21.readDevice();

                    java.util.Calendar MissionTimestamp = _Container21.getMissionTimeStamp(_etat);
                    //je rajoute la ligne qui en cas de création depuis un appareil il faut transformer la valeur UTC en valeur locale
                    DateTime missionStartDate = new DateTime(1970, 1, 1).AddMilliseconds(MissionTimestamp.getTimeInMillis()).ToLocalTime();
                    sbyte[] rawLogArray = new sbyte[0];

                    // The first sample is dated at the mission timestamp plus the first-log offset
                    // in milliseconds, not at DateDepart.
                    missionStartDate = missionStartDate.AddMilliseconds(_Container21.getFirstLogOffset(_etat));
                    rawLogArray = _Container21.getTemperatureLog(_etat);

                    _campagne.Voies[0].Valeurs = new Campagnes.Point[(int)_campagne.NbPoints];
                    for (int i = 0; i < _campagne.NbPoints; i++)
                    {
                        Campagnes.Point Pt = new Campagnes.Point();
                        // Each raw log byte is decoded, shifted by the offset and clamped to the
                        // physical range before conversion.
                        double localTemperature = _Container21.decodeTemperature(rawLogArray[i]) + _offsetCampagne;
                        if (localTemperature > _Container21.getPhysicalRangeHighTemperature()) localTemperature = _Container21.getPhysicalRangeHighTemperature();
                        else if (localTemperature < _Container21.getPhysicalRangeLowTemperature()) localTemperature = _Container21.getPhysicalRangeLowTemperature();

                        Pt.DateHeure = missionStartDate.AddSeconds(i * _campagne.IntervalleEnregistrement);
                        Pt.Valeur = System.Convert.ToSingle(localTemperature);
                        if (_campagne.Voies[0].Unite.Code == Protocoles.Norneren.Module.Unites.DEGRE_FAHRENHEIT)
                        {
                            Campagnes.Conversion convert = new Campagnes.Conversion(new Campagnes.Unite(Protocoles.Norneren.Module.Unites.DEGRE_CELSIUS), _campagne.Voies[0].Unite);
                            Pt.Valeur = convert.ConvertirValeur(Pt.Valeur);
                        }
                        _campagne.Voies[0].Valeurs[i] = Pt;
                    }
                }
            }
            // The event is logged only when reading succeeded.
            if (resultat == Resultat.OK)
            {
                Utilisateurs.Evenement.AjouterEvenement(base.Designation + " - " + base.NumeroSerie, Utilisateurs.Evenement.TypesSources.PROGRAMME, Utilisateurs.Evenement.TypesEvenements.NORNEREN_KISTOCK_VALEURS_LUES, base.Designation + " - " + base.NumeroSerie);
            }
            return resultat;
        }

        public override bool VerifierAppareilIdentique()
        {
            // Always reports the same device, with no check made.
            return true;
        }

        public override Resultat ArreterCampagne()
        {
            Resultat rResultat = Resultat.OK;

            try
            {
                // The device is told to stop only when the campaign is in progress. A failed stop
                // leaves the state as it was and returns KO_Communication.
                if (_campagne.Etat == Protocoles.Norneren.Module_Kistock2015.EtatCampagne.EN_COURS)
                {
                    if (_container is com.dalsemi.onewire.container.OneWireContainer41)
                    {
                        com.dalsemi.onewire.container.OneWireContainer41 Container = _container as com.dalsemi.onewire.container.OneWireContainer41;
                        Container.stopMission();
                    }
                    else if (_container is com.dalsemi.onewire.container.OneWireContainer21)
                    {
                        com.dalsemi.onewire.container.OneWireContainer21 Container = _container as com.dalsemi.onewire.container.OneWireContainer21;
                        Container.disableMission();
                    }
                }
                // The campaign is marked ARRETE even when it was not in progress, as long as no
                // exception occurred.
                _campagne.Etat = Protocoles.Norneren.Module_Kistock2015.EtatCampagne.ARRETE;
            }
            catch (Exception)
            {
                rResultat = Resultat.KO_Communication;
            }
            return rResultat;
        }

        /// <summary>
        /// Returns one point with the current temperature, rounded to 0.5 steps and converted for
        /// Fahrenheit. Any failure, including an empty channel list, yields NaN. The point's date
        /// is left unset.
        /// </summary>
        public override Campagnes.Point[] LirePointDirect()
        {
            Campagnes.Point[] Points = new Campagnes.Point[1];
            Points[0] = new Campagnes.Point();

            try
            {
                if (_container is com.dalsemi.onewire.container.OneWireContainer41)
                {
                    com.dalsemi.onewire.container.OneWireContainer41 _Container41 = _container as com.dalsemi.onewire.container.OneWireContainer41;
                    _etat = _Container41.readDevice();
                    Points[0].Valeur = System.Convert.ToSingle(_Container41.getTemperature(_etat));
                }
                else if (_container is com.dalsemi.onewire.container.OneWireContainer21)
                {
                    com.dalsemi.onewire.container.OneWireContainer21 _Container21 = _container as com.dalsemi.onewire.container.OneWireContainer21;
                    _etat = _Container21.readDevice();
                    Points[0].Valeur = System.Convert.ToSingle(_Container21.getTemperature(_etat));
                }

                // For example 21.37 / 5 = 4.274, which rounds to 4.3 and gives 21.5.
                Points[0].Valeur = (float)System.Math.Round((Points[0].Valeur / 5f), 1) * 5f;

                if (_campagne.Voies[0].Unite.Code == Protocoles.Norneren.Module.Unites.DEGRE_FAHRENHEIT)
                {
                    Campagnes.Conversion convert = new Campagnes.Conversion(new Campagnes.Unite(Protocoles.Norneren.Module.Unites.DEGRE_CELSIUS), new Campagnes.Unite(Protocoles.Norneren.Module.Unites.DEGRE_FAHRENHEIT));
                    Points[0].Valeur = convert.ConvertirValeur(Points[0].Valeur);
                }
            }
            catch (Exception)
            {
                Points[0].Valeur = float.NaN;
            }
            return Points;
        }

        public override Resultat EcrireDateHeure(DateTime dDateHeure)
        {
            // Returns OK without touching the device; the family-21 clock is set by
            // EcrireConfiguration instead.
            return Resultat.OK;
        }
        #endregion

        #region "Méthodes Privées"
        public void Close()
        {
            _adapter.endExclusive();
        }

        /// <summary>
        /// Maps the library name to a designation and sets the matching value capacity: 2048 for
        /// the "DS1921" name, 8192 for the two "DS1922" names. The match ignores case. An unknown
        /// name returns "" and leaves NombreValeursMax unchanged.
        /// </summary>
        private string RecupNomNORNEREN(string nNomConstructeur)
        {
            string tmp = "";

            //Recherche du type d'appareil
            if (nNomConstructeur.ToUpper().Contains("DS1921"))
            {
                tmp = "KT20-G";
                _campagne.NombreValeursMax = 2048;
            }
            else if (nNomConstructeur.ToUpper().Contains("DS1922L"))
            {
                tmp = "KT20-L";
                _campagne.NombreValeursMax = 8192;
            }
            else if (nNomConstructeur.ToUpper().Contains("DS1922T"))
            {
                tmp = "KT20-T";
                _campagne.NombreValeursMax = 8192;
            }
            return tmp;
        }

        //Fonction de lecture de page mémoire d'un NORNEREN implémentant une tentative en cas d'échec
        private bool ReadPageCRC(com.dalsemi.onewire.container.PagedMemoryBank mem, int page, bool readContinue, sbyte[] buffer, int offset)
        {
            // Retries the CRC-checked page read until it succeeds or 20 attempts have failed.
            // Exceptions are swallowed, and false is returned after the 20th failure so callers
            // can return KO_Communication.
            bool ret = false;
            int cpt = 0;
            int nbreEssais = 20;
            while (!ret)
            {
                try
                {
                    mem.readPageCRC(page, readContinue, buffer, offset);
                    ret = true;
                }
                catch (System.Exception)
                {
                    cpt++;
                    if (cpt >= nbreEssais)
                        break;
                }
            }
            return ret;
        }

        //Fonction de lecture de la température d'alarme d'un conteneur NORNEREN41 implémentant une tentative en cas d'échec
        private double Owc41GetTemperatureAlarm(com.dalsemi.onewire.container.OneWireContainer41 owc41, int alarmType, sbyte[] etat)
        {
            // Same 20-attempt retry, but the 20th failure rethrows the last exception to the
            // caller.
            bool lOk = false;
            double ret = 0.0;
            int cpt = 0;
            int nbreEssais = 20;
            while (!lOk)
            {
                try
                {
                    ret = owc41.getTemperatureAlarm(alarmType, etat);
                    lOk = true;
                }
                catch (System.Exception)
                {
                    cpt++;
                    if (cpt >= nbreEssais)
                        throw;
                }
            }
            return ret;
        }

        //Fonction de lecture d'un octet d'un conteneur NORNEREN41 implémentant une tentative en cas d'échec
        private sbyte Owc41ReadByte(com.dalsemi.onewire.container.OneWireContainer41 owc41, int memAdress)
        {
            // Returns the raw signed byte after up to 20 attempts and rethrows on the last
            // failure; callers add 256 to negatives themselves.
            bool lOk = false;
            sbyte ret = 0;
            int cpt = 0;
            int nbreEssais = 20;
            while (!lOk)
            {
                try
                {
                    ret = owc41.readByte(memAdress);
                    lOk = true;
                }
                catch (System.Exception)
                {
                    cpt++;
                    if (cpt >= nbreEssais)
                        throw;
                }
            }
            return ret;
        }
        #endregion

    }
}
