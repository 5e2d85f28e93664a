/*
 * Reads a whole file into a byte array. Any failure, such as a missing or locked file, yields an
 * empty array rather than an exception, so callers cannot tell a failure from an empty file.
 */
using System.IO;

namespace Utils
{
    public class FileMgr
    {
        ///*******************************************************************
        public static byte[] GetFileBuf(string path)
        {
            byte[] buf = new byte[0];

            try
            {
                System.IO.FileStream fileStr = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                System.IO.BinaryReader reader = new System.IO.BinaryReader(fileStr);

                long dataLength = fileStr.Length;
                buf = new byte[dataLength];
                buf = reader.ReadBytes((int)dataLength);

                reader.Close();
                fileStr.Close();
            }
            catch
            { }

            return (buf);
        }
    }
}
