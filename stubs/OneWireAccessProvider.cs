// Stand-in for the 1-Wire API's access provider: it hands out the one stand-in reader.
using com.dalsemi.onewire.adapter;

namespace com.dalsemi.onewire
{
    public class OneWireAccessProvider
    {
        private static readonly DSPortAdapter _lecteur = new DSPortAdapter();

        public static DSPortAdapter getDefaultAdapter()
        {
            return _lecteur;
        }
    }
}
