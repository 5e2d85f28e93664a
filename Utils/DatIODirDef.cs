namespace Utils
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // direction of a module's DataIO: BufIO writes only for WRITEtoFile, every other name is an alias
    public enum DatIODirDef
    {
        READfmFILE = 0,
        WRITEtoFile = 1,

        /// <summary>
        /// Aliases share a value, so ToString of a value may give any of its names.
        /// </summary>
        SerialiseIn = READfmFILE,
        Read = READfmFILE,

        Write = WRITEtoFile,
        WR = WRITEtoFile,
        Send = WRITEtoFile,
        SerialiseOut = WRITEtoFile,
        Export = WRITEtoFile,
        IoGet = WRITEtoFile,
    }
}
