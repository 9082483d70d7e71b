// Stand-in for a 1-Wire memory bank in 32-byte pages, over a button's register page or user memory.
using System;
using Simulateur;

namespace com.dalsemi.onewire.container
{
    public class PagedMemoryBank
    {
        private readonly OneWireContainer _container;
        private readonly Func<Bouton, sbyte[]> _zone;

        internal PagedMemoryBank(OneWireContainer container, Func<Bouton, sbyte[]> zone)
        {
            _container = container;
            _zone = zone;
        }

        public int getPageLength()
        {
            return 32;
        }

        public void readPageCRC(int page, bool readContinue, sbyte[] readBuf, int offset)
        {
            // No CRC check, and readContinue is ignored; the 1-Wire API verifies the page CRC.
            Array.Copy(_zone(_container.Bouton), page * 32, readBuf, offset, 32);
        }

        public void write(int startAddr, sbyte[] writeBuf, int offset, int len)
        {
            Array.Copy(writeBuf, offset, _zone(_container.Bouton), startAddr, len);
        }
    }
}
