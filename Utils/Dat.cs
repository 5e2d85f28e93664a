/*
 * Checks whether a byte buffer holds only zeros, and lists its bytes as comma-separated decimal
 * text.
 */
namespace Utils
{
    public static class Dat
    {
        public static bool IsBufEmpty(ref byte[] buf)
        {
            // An empty buffer also counts as empty.
            bool emp = true;
            int max = buf.Length;
            for (int i = 0; i < max; i += 1)
            {
                if (buf[i] > 0) emp = false;
            }
            return (emp);
        }

        public static string ToString(byte[] buf)
        {
            string str = "";
            for (int i = 0; i < buf.Length; i += 1)
            {
                // Every value is followed by a comma, the last one too: {1,2} gives "1,2,".
                str = str + buf[i].ToString() + ",";
            }
            return (str);
        }
    }
}
