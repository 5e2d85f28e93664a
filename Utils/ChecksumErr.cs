/*
 * Computes additive checksums: a byte sum over the start of a buffer, and a sum of the decimal
 * digits in a string.
 */
namespace Utils
{
    public static class Checksum
    {
        public static byte Calc(byte[] Dat, int ChecksumIdx)
        {
            byte checksum = 0;
            // Returns 0 unless the buffer extends past ChecksumIdx; bytes before that index are
            // summed modulo 256, e.g. 200 + 100 gives 44.
            if (Dat.Length > ChecksumIdx)
            {
                for (int i = 0; i < ChecksumIdx; i += 1)
                {
                    checksum += Dat[i];
                }
            }

            return (checksum);
        }

        public static int Calc(string str)
        {
            int checksum = 0;
            for (int i = 0; i < str.Length; i += 1)
            {
                string s = str.Substring(i, 1);
                int byt = 0;
                // A character that is not a digit fails to parse and adds 0, so "12a3" gives 6.
                int.TryParse(s, out byt);
                checksum += byt;
            }

            return (checksum);
        }
    }
}
