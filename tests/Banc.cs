using System;
using System.IO;
using Campagnes;
using com.dalsemi.onewire;
using Produits;
using Simulateur;
using Xunit;

// Les tests partagent le lecteur : un seul à la fois.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KT20.Tests
{
    /// <summary>
    /// Un KT20 et le bouton simulé qu'il pilote sur le lecteur partagé, retiré à la fin du test.
    /// </summary>
    public abstract class Banc : IDisposable
    {
        protected readonly KT20 _kt20 = new KT20();
        protected Bouton _bouton = null;

        // Un bouton avec la signature que EcrireConfiguration écrit et un offset de 2,0 degrés dans ses deux
        // emplacements.
        protected void Poser(string modele, bool signe = true)
        {
            _bouton = new Bouton(modele);
            if (signe)
            {
                _bouton.Memoire[0] = 0x4B;
                _bouton.Memoire[1] = 0x49;
                _bouton.Memoire[2] = 0x4D;
                _bouton.Memoire[3] = 0x4F;
            }
            _bouton.Memoire[224] = 20;
            _bouton.Memoire[226] = 20;
            OneWireAccessProvider.getDefaultAdapter().Poser(_bouton);
        }

        // Comme le programme : identifier, lire, régler, écrire, puis identifier et relire.
        protected Campagne Configurer(string modele, Action<Campagne> reglage)
        {
            Poser(modele);
            Relire();
            reglage(_kt20.Campagne);
            Assert.Equal(Resultat.OK, _kt20.EcrireConfiguration());
            Relire();
            return _kt20.Campagne;
        }

        protected void Relire()
        {
            Assert.Equal(Resultat.OK, _kt20.Identifier());
            Assert.Equal(Resultat.OK, _kt20.LireConfiguration());
        }

        protected static string[] Journal()
        {
            return File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Evenements.txt"));
        }

        public void Dispose()
        {
            OneWireAccessProvider.getDefaultAdapter().Retirer(_bouton);
        }
    }
}
