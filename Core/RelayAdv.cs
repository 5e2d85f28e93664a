/*
 * Registers the relay config module and, unlike the PV modules, also hands Exec to the Module.
 * Exec reads module.status, so it relies on the constructor having filled the static module field.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Utils;
using static Utils.File;

namespace Core
{
  public class RelayAdv
  {
    public static Module module;

    /// <summary>
    /// Each new instance replaces the shared static module.
    /// </summary>
    public RelayAdv()
    {
      module = new Module(Module.Id.RelayAdv, Default, DataIO, Exec, true, true, true, "Relay Config (DRADETRO-M-RC)");

      Default();
    }

    public static bool Default()
    {
      return true;
    }

    public static byte[] DataIO(byte[] buf, DatIODirDef dir)
    {
      int len = 0;
      byte[] compactArray;

      if (dir == DatIODirDef.Export)
      {
        int bufLen = 10;

        buf = new byte[bufLen];
      }
      compactArray = new byte[len + 1];
      System.Array.Copy(buf, compactArray, compactArray.Length);

      return compactArray;
    }

    public static Module.StatusDef Exec(DateTime dt)
    {
      return module.status;
    }
  }
}
