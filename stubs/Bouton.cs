// Stand-in for a button temperature logger, which cannot be had here: a DS1921G (family 0x21), a DS1922L or a
// DS1922T (family 0x41). It holds its ROM address, 512 bytes of user memory, its register page (0x200 to 0x23F,
// indexed by the low six bits of an address), its clock, the temperature it senses and its log, and logs one sample
// each time Echantillonner is called, as the part does at each interval.
using System;

namespace Simulateur
{
    public class Bouton
    {
        #region "Variables"
        private static int _dernierNumero = 0;
        private readonly sbyte[] _journal;
        private double _temperature = 0;

        public readonly string Modele;
        public readonly string Adresse;
        public readonly sbyte[] Memoire = new sbyte[512];
        internal readonly int Famille;
        internal readonly sbyte[] Registres = new sbyte[64];
        #endregion

        #region "Registres"
        // Both parts: the clock, in seconds since 1970 (UTC), at 0x200..0x203.
        internal const int HORLOGE = 0x00;

        internal bool EstDS1921 { get { return Famille == 0x21; } }
        // DS1921G: control 0x20E and status 0x214, with the bits that KT20 names. DS1922: clock control 0x212
        // (0x01 running, 0x02 rate in seconds), mission control 0x213 (0x01 logging, 0x04 16 bits, 0x08 rollover,
        // 0x10 start upon alarm) and status 0x215 (0x02 mission running, 0x10 waiting for an alarm).
        internal int Etat { get { return EstDS1921 ? 0x14 : 0x15; } }
        internal int BitMission { get { return EstDS1921 ? 0x20 : 0x02; } }
        internal int Controle { get { return EstDS1921 ? 0x0E : 0x13; } }
        internal int RegistreHorloge { get { return EstDS1921 ? 0x0E : 0x12; } }
        internal int BitHorloge { get { return EstDS1921 ? 0x80 : 0x01; } }
        // Start delay in minutes, mission timestamp (the first sample, seconds since 1970), samples counter.
        internal int Delai { get { return EstDS1921 ? 0x12 : 0x16; } }
        internal int TailleDelai { get { return EstDS1921 ? 2 : 3; } }
        internal int Horodatage { get { return EstDS1921 ? 0x15 : 0x19; } }
        internal int Compteur { get { return EstDS1921 ? 0x1A : 0x20; } }

        // Sample interval in seconds: DS1921G minutes at 0x20D, DS1922 16 bits at 0x206.
        private long Intervalle
        {
            get { return EstDS1921 ? (byte)Registres[0x0D] * 60 : Lire(Registres, 0x06, 2) * (Drapeau(Registres, 0x12, 0x02) ? 1 : 60); }
        }

        // Alarm thresholds: type 0 low, 1 high.
        internal int Seuil(int type)
        {
            if (type != 0 && type != 1)
            {
                throw new ArgumentException("Unknown alarm type: " + type);
            }
            return (EstDS1921 ? 0x0B : 0x08) + type;
        }

        internal static long Lire(sbyte[] registres, int index, int taille)
        {
            long valeur = 0;
            for (int k = taille - 1; k >= 0; k--)
            {
                valeur = valeur * 256 + (byte)registres[index + k];
            }
            return valeur;
        }

        internal static void Ecrire(sbyte[] registres, int index, int taille, long valeur)
        {
            for (int k = 0; k < taille; k++)
            {
                registres[index + k] = (sbyte)(valeur >> (8 * k));
            }
        }

        internal static bool Drapeau(sbyte[] registres, int index, int bit)
        {
            return (registres[index] & bit) != 0;
        }

        internal static void Marquer(sbyte[] registres, int index, int bit, bool valeur)
        {
            registres[index] = (sbyte)(valeur ? (byte)registres[index] | bit : (byte)registres[index] & ~bit);
        }
        #endregion

        #region "Températures"
        internal double TemperatureMin { get { return Modele == "DS1922T" ? 0 : -40; } }
        internal double TemperatureMax { get { return Modele == "DS1922T" ? 125 : 85; } }

        // °C to the 8-bit value of a sample or a threshold: DS1921G T = raw / 2 - 40 to the nearest step,
        // DS1922 T = min - 1 + raw / 2 to the step below.
        internal int Coder(double temperature)
        {
            double pas = EstDS1921 ? Math.Round((temperature + 40) * 2) : Math.Floor((temperature - TemperatureMin + 1) * 2);
            return (int)Math.Max(0, Math.Min(255, pas));
        }

        internal double Decoder(sbyte brut)
        {
            return (EstDS1921 ? -40 : TemperatureMin - 1) + (byte)brut / 2.0;
        }

        // The sensed temperature, kept in the temperature register: 8 bits at 0x211 on the DS1921G, 16 bits at
        // 0x20C..0x20D (1/512 degree) on the DS1922.
        public double Temperature
        {
            get { return _temperature; }
            set
            {
                _temperature = value;
                if (EstDS1921)
                {
                    Registres[0x11] = (sbyte)Coder(value);
                }
                else
                {
                    Ecrire(Registres, 0x0C, 2, (long)Math.Max(0, Math.Min(65535, Math.Floor((value - TemperatureMin + 1) * 512))));
                }
            }
        }

        internal double LireTemperature(sbyte[] registres)
        {
            return EstDS1921 ? Decoder(registres[0x11]) : TemperatureMin - 1 + Lire(registres, 0x0C, 2) / 512.0;
        }
        #endregion

        #region "Constructeurs et destructeurs"
        public Bouton(string modele)
        {
            Modele = modele;
            Famille = modele.StartsWith("DS1921") ? 0x21 : 0x41;
            Adresse = (++_dernierNumero).ToString("X14") + Famille.ToString("X2");
            _journal = new sbyte[EstDS1921 ? 2048 : 8192];
        }
        #endregion

        #region "Journal"
        internal int Capacite { get { return _journal.Length; } }

        // The samples kept, oldest first: with rollover, the oldest went.
        internal sbyte[] Journal()
        {
            long total = Lire(Registres, Compteur, 3);
            sbyte[] echantillons = new sbyte[Math.Min(total, _journal.Length)];
            for (int i = 0; i < echantillons.Length; i++)
            {
                echantillons[i] = _journal[(total - echantillons.Length + i) % _journal.Length];
            }
            return echantillons;
        }

        internal void Effacer()
        {
            Array.Clear(_journal, 0, _journal.Length);
            Ecrire(Registres, Compteur, 3, 0);
            Ecrire(Registres, Horodatage, 4, 0);
            Ecrire(Registres, Delai, TailleDelai, 0);
        }

        // One interval of a running mission: the start delay runs out first, a DS1922 waiting for an alarm starts
        // once the temperature crosses an enabled threshold, and a full log goes on only with rollover.
        public void Echantillonner()
        {
            sbyte[] r = Registres;
            if (!Drapeau(r, Etat, BitMission) || !Drapeau(r, RegistreHorloge, BitHorloge) || (!EstDS1921 && !Drapeau(r, 0x13, 0x01)))
            {
                return;
            }
            long horloge = Lire(r, HORLOGE, 4) + Lire(r, Delai, TailleDelai) * 60;
            Ecrire(r, Delai, TailleDelai, 0);
            int brut = Coder(_temperature);
            if (!EstDS1921 && ((Drapeau(r, 0x10, 0x01) && brut <= (byte)r[0x08]) || (Drapeau(r, 0x10, 0x02) && brut >= (byte)r[0x09])))
            {
                Marquer(r, 0x15, 0x10, false);
            }
            long total = Lire(r, Compteur, 3);
            bool attente = !EstDS1921 && Drapeau(r, 0x15, 0x10);
            if (!attente && (total < _journal.Length || Drapeau(r, Controle, 0x08)))
            {
                if (total == 0)
                {
                    Ecrire(r, Horodatage, 4, horloge);
                }
                _journal[total % _journal.Length] = (sbyte)brut;
                Ecrire(r, Compteur, 3, total + 1);
            }
            Ecrire(r, HORLOGE, 4, horloge + Intervalle);
        }
        #endregion
    }
}
