// Stand-in for the 1-Wire reader (DSPortAdapter): it holds the buttons that the example or a test puts on it.
using System;
using System.Collections.Generic;
using System.IO;
using Simulateur;

namespace com.dalsemi.onewire.adapter
{
    public class DSPortAdapter
    {
        #region "Variables"
        private readonly List<Bouton> _boutons = new List<Bouton>();
        private sbyte[] _familles = new sbyte[0];
        private Bouton _trouve = null;
        #endregion

        #region "Boutons du lecteur (propres au stand-in)"
        public void Poser(Bouton bouton)
        {
            _boutons.Add(bouton);
        }

        public void Retirer(Bouton bouton)
        {
            _boutons.Remove(bouton);
        }

        // The button at this address, or a read error once it is off the reader.
        internal Bouton Trouver(string adresse)
        {
            Bouton bouton = _boutons.Find(b => b.Adresse == adresse);
            if (bouton == null)
            {
                throw new IOException("1-Wire device not found: " + adresse);
            }
            return bouton;
        }
        #endregion

        #region "1-Wire"
        public void targetFamily(sbyte[] family)
        {
            _familles = family;
        }

        // One program talks to this reader: exclusive use is always granted.
        public bool beginExclusive(bool blocking)
        {
            return true;
        }

        public void endExclusive()
        {
        }

        // Presence pulse: 1 when a button is on the reader.
        public int reset()
        {
            return _boutons.Count > 0 ? 1 : 0;
        }

        // The search always finds every device of the target families, alarmed or not.
        public void setSearchAllDevices()
        {
        }

        public bool findFirstDevice()
        {
            _trouve = _boutons.Find(b => _familles.Length == 0 || Array.IndexOf(_familles, (sbyte)b.Famille) >= 0);
            return _trouve != null;
        }

        public string getAddressAsString()
        {
            return _trouve.Adresse;
        }
        #endregion
    }
}
