/*
 * Tests Utils.File.IOAsync round trips through a DataIO callback and a Default callback. DataIO
 * moves the test's fields through Utils.File.BufIO in one fixed order. Default resets those fields
 * and counts its own calls. Each test points the static project folder at a new temporary
 * directory, so .Dat files under its Config folder never carry over between tests. Because that
 * folder is static, the assembly turns off parallel test runs.
 */
using System;
using System.IO;
using Utils;
using Xunit;

// the engine and its data folder are static: tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dradetro.Tests
{
    // Utils.File.IOAsync with a DataIO written the way the modules write theirs
    public class FileIOTests
    {
        string name = "";
        bool flag;
        int count;
        int[] arr = new int[3];
        /// <summary>
        /// Counts the calls to Default. xUnit builds a new instance for each test, so this starts
        /// at zero in every test.
        /// </summary>
        int defaults;

        bool Default()
        {
            defaults += 1;
            // The defaults differ from anything the tests write, for example count = -1, so an
            // assert can tell a reset from a read.
            name = "default"; flag = false; count = -1; arr = new int[3];
            return (true);
        }

        byte[] DataIO(byte[] buf, DatIODirDef dir)
        {
            int idx = 0;
            // On Write a new 200-byte buffer is filled. On a read, buf arrives holding the file's
            // bytes.
            if (dir == DatIODirDef.Write) buf = new byte[200];
            // Fields go in the same order in both directions while idx moves past each one, so the
            // read order must match the write order.
            Utils.File.BufIO(ref buf, ref idx, dir, ref name);
            Utils.File.BufIO(ref buf, ref idx, dir, ref flag);
            Utils.File.BufIO(ref buf, ref idx, dir, ref count);
            // Array elements use the form of BufIO that takes and returns the value, which is
            // assigned back to arr[i].
            for (int i = 0; i < arr.Length; i += 1) arr[i] = Utils.File.BufIO(ref buf, ref idx, dir, arr[i]);
            return (buf);
        }

        static string NewFolder()
        {
            // The "N" format is 32 hex digits with no hyphens, giving each test a folder of its
            // own.
            string dir = Path.Combine(Path.GetTempPath(), "dradetro-test-" + Guid.NewGuid().ToString("N"));
            Utils.File.cc100folderProjectFolder = dir;
            return (dir);
        }

        [Fact]
        public void WrittenValuesReadBackEqual()
        {
            string dir = NewFolder();
            name = "Kitchen"; flag = true; count = 1234; arr = new int[] { 7, -8, 9 };
            // The file lands at <folder>/Config/T1.Dat.
            new Utils.File().IOAsync("99999999", DatIODirDef.WRITEtoFile, Default, DataIO, "T1");
            Assert.True(System.IO.File.Exists(Path.Combine(dir, "Config", "T1.Dat")));

            // The fields are cleared so that a read which changed nothing would fail the asserts
            // below.
            name = ""; flag = false; count = 0; arr = new int[3];
            Utils.File.StateDef st = new Utils.File().IOAsync("99999999", DatIODirDef.READfmFILE, Default, DataIO, "T1");
            Assert.Equal(Utils.File.StateDef.None, st);
            // defaults stays 0 because the file was found and read.
            Assert.Equal(0, defaults);
            Assert.Equal("Kitchen", name);
            Assert.True(flag);
            Assert.Equal(1234, count);
            Assert.Equal(new[] { 7, -8, 9 }, arr);

            // a write that fails (a name longer than the buffer) leaves the file as it was
            name = new string('x', 300);
            st = new Utils.File().IOAsync("99999999", DatIODirDef.WRITEtoFile, Default, DataIO, "T1");
            Assert.Equal(Utils.File.StateDef.ErrUnableToWriteFile, st);
            new Utils.File().IOAsync("99999999", DatIODirDef.READfmFILE, Default, DataIO, "T1");
            Assert.Equal("Kitchen", name);
        }

        [Fact]
        public void MissingFileGivesDefaultsAndIsWritten()
        {
            // A missing file makes Default run once. The file is then written with the defaults,
            // so it holds more than one byte.
            string dir = NewFolder();
            name = "x";
            new Utils.File().IOAsync("99999999", DatIODirDef.READfmFILE, Default, DataIO, "T2");
            Assert.Equal(1, defaults);
            Assert.Equal("default", name);
            Assert.True(new FileInfo(Path.Combine(dir, "Config", "T2.Dat")).Length > 1);
        }

        [Fact]
        public void TooShortFileGivesDefaults()
        {
            // A one-byte file is too short to read, so the read reports ErrUninitializedFile and
            // Default sets count to -1.
            string dir = NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "Config"));
            System.IO.File.WriteAllBytes(Path.Combine(dir, "Config", "T3.Dat"), new byte[] { 1 });
            Utils.File.StateDef st = new Utils.File().IOAsync("99999999", DatIODirDef.READfmFILE, Default, DataIO, "T3");
            Assert.Equal(Utils.File.StateDef.ErrUninitializedFile, st);
            Assert.Equal(1, defaults);
            Assert.Equal(-1, count);
        }
    }
}
