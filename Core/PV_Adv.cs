/*
 * Registers the advanced PV module: the constructor hands Default and DataIO to a new Module kept
 * in a static field, then runs Default. DataIO's result is one byte long, since len stays zero.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Utils;
using static Utils.File;

namespace Core
{
  public class PV_Adv
  {
    public static Module module;

    public PV_Adv()
    {
      module = new Module(Module.Id.PVAdv, Default, DataIO, null, true, true, true, "PV - Advanced (DRADETRO-M-PV-Adv)");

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
  }
}
