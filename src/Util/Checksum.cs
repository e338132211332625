/*
 * Returns the negated byte sum of data[0] through data[size] inclusive, so the sum plus the result
 * is zero modulo 256.
 */
namespace Elnolor.Sytera.Util
{
    public class Checksum
    {
        #region Public Methods (1) 

        public static byte Crc8(byte[] data, int size)
        {
            byte crc = 0;
            for (int i = 0; i <= size; i++)
                crc += data[i];
            return (byte)-crc;
        }

        #endregion Public Methods 
    }
}
