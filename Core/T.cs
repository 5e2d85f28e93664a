/*
 * Plain holders for temperature tables indexed by device and channel; TDef allocates the five
 * arrays of its ChDef with the given sizes.
 */
namespace Core
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // temperatures of n devices with their channels, in tenths of a degree, with their out-of-range flags
    public class T
    {
        public class TDef
        {
            public ChDef Ch;

            /// <summary>
            /// n and channels fix both dimensions, and every value starts at 0 or false.
            /// </summary>
            public TDef(int n, int channels)
            {
                Ch = new ChDef();
                Ch.T = new int[n, channels];
                Ch.ChT10Deg = new int[n, channels];
                Ch.ChT10DegTw = new int[n, channels];
                Ch.IsInvalidHi = new bool[n, channels];
                Ch.IsInvalidLo = new bool[n, channels];
            }
        }

        /// <summary>
        /// Has no constructor of its own, so its arrays stay null unless assigned, as TDef does.
        /// </summary>
        public class ChDef
        {
            public int[,] T;
            public int[,] ChT10Deg;
            public int[,] ChT10DegTw;
            public bool[,] IsInvalidHi;
            public bool[,] IsInvalidLo;
        }
    }
}
