/*
 * Keeps the SMS enable flag in a static DatDef and moves it to and from a byte buffer through
 * BufIO. Default resets Dat, so Enable starts false.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Utils;
using static Utils.File;

namespace Core
{
  public class SMS
  {
    public static Module module;
    public static DatDef Dat;

    public SMS()
    {
      module = new Module(Module.Id.SMS, Default, DataIO, null, true, false, false, "");

      Default();
    }

    public static bool Default()
    {
      Dat = default(DatDef);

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
      BufIO(ref buf, ref len, dir, ref Dat.Enable);
      // The result keeps len + 1 bytes, so its size follows wherever BufIO left len.
      compactArray = new byte[len + 1];
      System.Array.Copy(buf, compactArray, compactArray.Length);

      return compactArray;
    }

    public struct DatDef
    {
      public bool Enable;
    }
  }
}
