/*
 * Loads and stores settings data as binary .Dat files, and moves project files between folders,
 * devices and a remote server. IOAsync reads a file and hands its bytes to a caller-supplied
 * _DataIO callback, or asks that callback for bytes and writes them. It falls back to _DataDefault
 * when data is missing or a callback throws. The BufIO overloads take the same DatIODirDef
 * direction and move one field at a time between a byte array and a variable at an advancing
 * cursor. Static fields such as RootType, Root, cc100folderProjectFolder and ProjectPath are
 * shared by all instances and by the static helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Utils
{
    public class File
    {
        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        // <summary>
        // define installer branding
        // </summary>
        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        public static string InstallerId = "LannevioControls";

        /// <summary>
        /// Result codes returned by IOAsync, Delete, both Copy overloads and CloudIO; None means
        /// the call finished without a reported error.
        /// </summary>
        public enum StateDef
        {
            None,
            NoneProcessing,
            ProcessComplete,
            ErrInvalidRecord,
            ErrReadRecord,
            ErrUnableToCreateFolder,
            ErrUnableToReadFile,
            ErrUninitializedFile,
            ErrUnableToWriteFile,
            ErrUnableToDeleteFile,
            ErrInvalidTarget,
            ErrDataStructureDoesNotExist,
            ErrBackupFolder,
            ErrRawSerialize,
            ErrRawDeSerialize,
            ErrMemDeviceNotpresent,

            ErrDirectorySourceInvalid,
            ErrDirectoryDestInvalid,
            ErrUploadToCloud,
            ErrDownloadFromCloud,
        };

        public enum RootTypeDef { Project, Template, Installer, SheetImages };
        public enum TargetDef { Primary, MemoryStick, Desktop };
        public enum PrintTargetDef { Printer, Pdf };
        /// <summary>
        /// Set through Target and put back to Primary at the end of each IOAsync call.
        /// </summary>
        TargetDef target = TargetDef.Primary;

        public enum FileExtension { DAT, SPT };

        public TargetDef Target
        {
            set
            {
                target = value;
            }
        }

        public static string ProjectPath
        {
            get
            {
                return (projectPath);
            }
            set 
            {
                projectPath = value;
            }
        } 

        public static string ProjectName
        {
            get
            {
                return (projectName);
            }
            set
            {
                projectName = value;
            }
        }

        /// <summary>
        /// These are static, so ProjectPath and ProjectName hold one value per process, shared by
        /// every File instance; ProjectPathExists reads projectPath.
        /// </summary>
        static string projectPath = "";
        static string projectName = "";

        string fileName = "";

        /// <summary>
        /// Created per instance, so it serializes IOAsync callback and write work only among calls
        /// on the same File object; two instances do not exclude each other.
        /// </summary>
        private readonly object locker;
        /// <summary>
        /// True from the start to the end of an IOAsync call; it is a plain field with no locking.
        /// </summary>
        bool isProcessing = false;

        public bool IsProcessing
        {
            get
            {
                return (isProcessing);
            }
        }

        Func<byte[], DatIODirDef, byte[]> DataIO;
        Action _Default;
        Func<bool> DataDefault;
        Func<bool> IsWriteEnabled;

        public enum FilePathRootActionDef { Check, Create };

        /// <summary>
        /// Shared by all callers: Delete builds its folder from this name, and Path and IOAsync set
        /// it back to Project.
        /// </summary>
        public static RootTypeDef RootType = RootTypeDef.Project;
        public static string Root = "";
        public static string Reference = "";
        /// <summary>
        /// Base folder for Path; when it is empty, Path.Combine yields the relative folder "Config"
        /// under the current directory.
        /// </summary>
        public static string cc100folderProjectFolder = "";

        public static RootTypeDef rootType
        {
            get
            {
                return RootType;
            }
            set
            {
                RootType = value;
            }
        }

        public static string[] GetFiles(string path, string ext)
        {
            // Stays null if Directory.GetFiles throws, for example on a missing folder or an
            // invalid pattern, so callers must check for null; ext is a search pattern such as
            // "*.Dat".
            string[] files = null;
            try
            {
                files = Directory.GetFiles(path, ext);
            }
            catch
            { }

            return (files);
        }

        public static void DeleteFilesInDirectory(string path)
        {
            // Deletes only the files directly in path, not subfolders; any error, such as a
            // missing folder or a locked file, is thrown to the caller.
            DirectoryInfo dir = new DirectoryInfo(path);

            foreach (FileInfo file in dir.GetFiles())
            {
                file.Delete();
            }
        }

        ///*******************************************************************
        public File()
        {
            this.locker = new object();
        }

        public File(string _fileName)
        {
            this.locker = new object();
            // CloudIO sends the file named by fileName; the parameterless constructor leaves it
            // empty.
            fileName = _fileName;
        }

        ///*******************************************************************
        public StateDef IOAsync(string serialNumber, DatIODirDef dir, Func<bool> _DataDefault, Func<byte[], DatIODirDef, byte[]> _DataIO, string _filename)
        {
            // Runs on the calling thread and returns when done: READfmFILE passes an existing
            // file's bytes to _DataIO, and WRITEtoFile stores whatever _DataIO returns as the
            // whole file.
            isProcessing = true;
            StateDef state = StateDef.None;

            // One-byte placeholder: when the file is missing, the write branch hands this to
            // _DataIO, which must return the full buffer to store.
            byte[] ioBuf = new byte[1];

            string pathRoot = Path(serialNumber, "Project");
            // The Config folder from Path plus name and extension, e.g. "Config/" and "Setup" give
            // "Config/Setup.Dat" when cc100folderProjectFolder is empty.
            string path = pathRoot + _filename + ".Dat";
            if (dir == DatIODirDef.READfmFILE)
            {
                if (System.IO.File.Exists(path))
                {
                    // The whole file is read into memory, and the stream and reader are closed
                    // before the lock is taken and the callback runs.
                    System.IO.FileStream fileStr = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    System.IO.BinaryReader reader = new System.IO.BinaryReader(fileStr);

                    long dataLength = fileStr.Length;
                    ioBuf = reader.ReadBytes((int)dataLength);

                    reader.Close();
                    fileStr.Close();

                    lock (locker)
                    {
                        try
                        {
                            // A file of 0 or 1 byte counts as uninitialized: defaults are loaded
                            // and ErrUninitializedFile is returned, but dir stays READfmFILE, so
                            // the file is not rewritten.
                            if (ioBuf.Length < 2)
                            {
                                state = StateDef.ErrUninitializedFile;
                                _DataDefault.Invoke();
                            }
                            else
                            {
                                ioBuf = _DataIO(ioBuf, DatIODirDef.READfmFILE);
                            }
                        }
                        catch
                        {
                            // Any exception from _DataIO while reading loads defaults and reports
                            // ErrUnableToReadFile; the file on disk is left as it was.
                            state = StateDef.ErrUnableToReadFile;
                            _DataDefault.Invoke();
                        }
                    }
                }
                else
                {
                    // No file yet: defaults are loaded first and dir switches to WRITEtoFile, so
                    // the write branch below serializes those defaults and creates the file.
                    _DataDefault.Invoke();
                    dir = DatIODirDef.WRITEtoFile;
                }
            }

            if (dir == DatIODirDef.WRITEtoFile)
            {
                lock (locker)
                {
                    try
                    {
                        ioBuf = _DataIO(ioBuf, DatIODirDef.WRITEtoFile);
                    }
                    catch
                    {
                        // After a failed serialization, defaults are loaded and the finally block
                        // skips the write, so the existing file is not replaced.
                        state = StateDef.ErrUnableToWriteFile;
                        _DataDefault.Invoke();
                    }
                    finally
                    {
                        if (state != StateDef.ErrUnableToWriteFile)
                        {
                            // FileMode.Create replaces any existing file and truncates it to the
                            // new length.
                            System.IO.FileStream fileStr = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(fileStr);

                            writer.Write(ioBuf, 0, ioBuf.Length);

                            writer.Close();
                            fileStr.Close();
                        }
                    }
                }
            }

            // Shared state is set back after every call, so a RootType or Target chosen for this
            // call does not carry over to the next one.
            RootType = RootTypeDef.Project;
            target = TargetDef.Primary;

            isProcessing = false;

            // None also covers the case where a missing file was created from defaults.
            return (state);
        }

        ///*******************************************************************
        public static string Path(string serialNumber = "99999999", string InstallerId = "Project", bool IsTempFile = false)
        {
            string path = "";
            try
            {
                // Builds <cc100folderProjectFolder>/Config/ with a trailing separator and creates
                // the folder if needed; errors are swallowed, so the returned path may name a
                // folder that does not exist.
                path = System.IO.Path.Combine(cc100folderProjectFolder, "Config") + System.IO.Path.DirectorySeparatorChar;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch { }

            // Every call resets the shared RootType to Project.
            RootType = RootTypeDef.Project;

            return (path);
        }

        ///*******************************************************************
        public static string GetRootFolderFromPath(string projectPath)
        {
            string path = "";
            int idxLast = 0;
            string ch = "";

            // Walks back from the end, counting characters up to and including the nearest "\" or
            // "/"; e.g. "a/b/c" stops at index 3 with idxLast 2, and Substring(4) returns "c".
            for (int i = projectPath.Length - 1; i > 0; i -= 1)
            {
                ch = projectPath.Substring(i, 1);
                idxLast += 1;

                if (ch == @"\" || ch == @"/")
                {
                    break;
                }
            }
            
            if (idxLast > 0)
            {
                // A trailing separator gives an empty result ("a/b/" returns ""), and so does an
                // empty input, where the loop never runs.
                path = projectPath.Substring(projectPath.Length - idxLast + 1);
            }

            return (path);
        }

        ///*******************************************************************
        public static StateDef Delete(string serialNumber, string filename)
        {
            StateDef state = StateDef.None;
            try
            {
                string path = "";
                // The folder is <current directory>/<RootType>/ and is created if missing, so a
                // call can leave empty folders behind even when nothing is deleted.
                path = System.IO.Directory.GetCurrentDirectory() + @"/" + RootType.ToString() + @"/";
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

                // Exactly 8 characters selects a per-serial subfolder, also created if missing;
                // any other length deletes directly under the RootType folder.
                if (serialNumber.Length == 8)
                {
                    path = path + serialNumber + @"/";
                    if (!System.IO.Directory.Exists(path))
                    {
                        System.IO.Directory.CreateDirectory(path);
                    }
                }
                if (System.IO.Directory.Exists(path))
                {
                    // System.IO.File.Delete does not throw for a file that does not exist, so a
                    // missing file still returns None; other failures return
                    // ErrUnableToDeleteFile.
                    System.IO.File.Delete(path + filename);
                }
            }
            catch
            {
                state = StateDef.ErrUnableToDeleteFile;
            }

            return (state);
        }

        ///*******************************************************************
        public static StateDef Copy(string filename, string serialNumber, DatIODirDef dir, string device)
        {
            File.StateDef state = File.StateDef.None;
            try
            {
                // device is joined to serialNumber with no separator, so it must end with one,
                // e.g. "E:\" and "12345678" give "E:\12345678"; this folder is created if missing.
                string pathMemOrDesktop = device + serialNumber;
                if (!System.IO.Directory.Exists(pathMemOrDesktop))
                {
                    System.IO.Directory.CreateDirectory(pathMemOrDesktop);
                }

                string pathLocal = Root + @"\Project";

                string source = "";
                string dest = "";
                // WRITEtoFile copies from Root\Project to the device folder; any other direction
                // copies the other way.
                if (dir == DatIODirDef.WRITEtoFile)
                {
                    source = pathLocal;
                    dest = pathMemOrDesktop;
                }
                else
                {
                    source = pathMemOrDesktop;
                    dest = pathLocal;
                }
                // File.Copy without overwrite throws when the destination file exists; that and
                // any other failure return ErrUnableToDeleteFile.
                System.IO.File.Copy(source + @"\" + filename, dest + @"\" + filename);
            }
            catch
            {
                state = File.StateDef.ErrUnableToDeleteFile;
            }

            return (state);
        }

        ///*******************************************************************
        public static StateDef Copy(string sourceDirName, string destDirName)
        {
            StateDef state = StateDef.None;
            // Get information about the source directory
            var dir = new DirectoryInfo(sourceDirName);

            // Check if the source directory exists
            if (!dir.Exists)
            {
                state = StateDef.ErrDirectorySourceInvalid;
                return (state);
            }

            // Cache directories before we start copying
            DirectoryInfo[] dirs = dir.GetDirectories();

            // Create the destination directory
            Directory.CreateDirectory(destDirName);

            // Get the files in the source directory and copy to the destination directory
            FileInfo[] files = dir.GetFiles();
            // Only the files directly in the source are copied; an existing destination file makes
            // CopyTo throw, and that exception, like any other here, reaches the caller.
            foreach (FileInfo file in files)
            {
                string targetFilePath = destDirName + "//" + file.Name;
                file.CopyTo(targetFilePath, overwrite: false);
            }

            return (state);
        }

        ///*******************************************************************
        public static void GetLogicalDevices()
        {
        }

        ///*******************************************************************
        public bool ProjectPathExists(string projectName, out string path)
        {
            bool exists = false;

            // The answer comes from the static projectPath; path receives it when the folder
            // exists and "" otherwise.
            path = projectPath;

            try
            {
                exists = System.IO.Directory.Exists(projectPath);
                if (!exists)
                {
                    path = "";
                }
            }
            catch { }

            return(exists);
        }

        public static byte[] ReadAllBytes(Stream stream)
        {
            // Copies from the stream's current position to its end; the stream is left open for
            // the caller.
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        ///*******************************************************************
        //
        //  cloudIO is used to upload to cloud or download from cloud to Machine Controller
        //
        public StateDef CloudIO(string VPS_Server, DatIODirDef dir)
        {
            StateDef state = StateDef.None;
            try
            {
                // Both values end up in a command line, so each is limited to letters, digits,
                // '.', '_' and '-'; anything else returns ErrUploadToCloud before a command is
                // built.
                if (!IsSafeArg(VPS_Server) || !IsSafeArg(fileName))
                {
                    return (StateDef.ErrUploadToCloud);
                }

                string source = "";

                // Working folder passed to System.Root.Linux.Cmd along with the command text.
                string dest = System.Root.Folder.RootDirectory() + "Project";
                if (dir == DatIODirDef.WRITEtoFile)
                {
                    // Upload pushes <fileName>.Dat from ~/cc200hv5/Project to ~/cc200Project on
                    // the server as root; -z compresses, -a keeps file attributes, and -P keeps
                    // partial transfers and shows progress.
                    source = "rsync -zaP ~/cc200hv5/Project/" + fileName + ".Dat" + " root@" + VPS_Server + ":~/cc200Project";
                }
                else
                {
                    // Download moves the same file in the opposite direction.
                    source = "rsync -zaP root@" + VPS_Server + ":~/cc200Project/" + fileName + ".Dat" + " ~/cc200hv5/Project";
                }

                string errstr = "";
                bool status = System.Root.Linux.Cmd(dest, source, out errstr);
                // A false result from Cmd, or any exception, gives ErrUploadToCloud for downloads
                // as well as uploads.
                if(status == false)
                {
                    state = StateDef.ErrUploadToCloud;
                }
            }
            catch
            {
                state = StateDef.ErrUploadToCloud;
            }

            return (state);
        }

        static bool IsSafeArg(string value)
        {
            // Both null and the empty string pass.
            return (value == null || Regex.IsMatch(value, @"^[A-Za-z0-9._\-]*$"));
        }

        ///*******************************************************************
        public static string BufIO(ref byte[] buf, ref int BufIdx, DatIODirDef dir, ref string Dat)
        {
            // Writes each character as one byte (only its low 8 bits), then a 0 terminator, and
            // moves the cursor by length + 1; e.g. "AB" at index 10 fills bytes 10 to 12 with 65,
            // 66, 0 and leaves BufIdx at 13. buf must already have that room.
            if (dir == DatIODirDef.WRITEtoFile)
            {
                // Null and empty both become "", stored as the terminator byte alone.
                if (Dat == null) Dat = "";
                if (Dat.Length == 0) Dat = "";
                int len = Dat.Length;
                for (int i = 0; i < len; i += 1)
                {
                    buf[BufIdx + i] = (byte)Dat[i];
                }
                buf[BufIdx + len] = 0;
                BufIdx = BufIdx + len + 1;
            }
            else
            {
                Dat = "";
                // Reads bytes up to the terminator, then steps past it so the next field starts
                // right after; a lone 0 byte reads as "".
                while (buf[BufIdx] != 0 && BufIdx < 100000)
                {
                    Dat = Dat + ((char)buf[BufIdx]).ToString();
                    BufIdx = BufIdx + 1;
                }
                BufIdx = BufIdx + 1;
            }
            return (Dat);
        }

        ///*******************************************************************
        public static void BufIO(ref byte[] buf, ref int BufIdx, DatIODirDef dir, ref bool Dat)
        {
            if (dir == DatIODirDef.WRITEtoFile)
            {
                // Stored as one byte, 0x00 or 0x01; on read, any nonzero byte gives true.
                if (Dat == false) buf[BufIdx] = 0x00; else buf[BufIdx] = 0x01;
            }
            else
            {
                Byte byt = buf[BufIdx];
                if (byt == 0x00)
                    Dat = false;
                else
                    Dat = true;
            }
            BufIdx = BufIdx + 1;
        }

        public static void BufIO(ref byte[] buf, ref int BufIdx, DatIODirDef dir, ref byte Dat)
        {
            if (dir == DatIODirDef.WRITEtoFile)
            {
                buf[BufIdx] = Dat;
            }
            else
            {
                Dat = buf[BufIdx];
            }
            BufIdx = BufIdx + 1;
        }

        public static void BufIO(ref byte[] buf, ref int BufIdx, DatIODirDef dir, ref sbyte Dat)
        {
            if (dir == DatIODirDef.WRITEtoFile)
            {
                // The cast keeps the bit pattern, so -1 is stored as 255 and read back as -1.
                buf[BufIdx] = (byte)Dat;
            }
            else
            {
                Dat = (sbyte)buf[BufIdx];
            }
            BufIdx = BufIdx + 1;
        }

        ///*******************************************************************
        public static void BufIO(ref byte[] buf, ref int BufIdx, DatIODirDef dir, ref Int32 Dat)
        {
            // A reader must call the overloads in the same order, and with the same types, as the
            // writer, since only the cursor locates each field. Sizes are 1 byte for bool, byte
            // and sbyte, 2 for Int16 and UInt16, 4 for Int32 and UInt32, 8 for Int64 and double,
            // and length + 1 for strings.
            if (dir == DatIODirDef.WRITEtoFile)
            {
                // BitConverter uses the machine's byte order, little-endian on common platforms,
                // so 1 is stored as 01 00 00 00.
                byte[] str = System.BitConverter.GetBytes(Dat);
                buf[BufIdx] = str[0];
                buf[BufIdx + 1] = str[1];
                buf[BufIdx + 2] = str[2];
                buf[BufIdx + 3] = str[3];
            }
            else
            {
                Dat = System.BitConverter.ToInt32(buf, BufIdx);
            }
            BufIdx = BufIdx + 4;
        }

        ///*******************************************************************
        public static void BufIO(ref byte[] buf, ref int BufIdx, DatIODirDef dir, ref Int64 Dat)
        {
            if (dir == DatIODirDef.WRITEtoFile)
            {
                byte[] str = System.BitConverter.GetBytes(Dat);
                buf[BufIdx] = str[0];
                buf[BufIdx + 1] = str[1];
                buf[BufIdx + 2] = str[2];
                buf[BufIdx + 3] = str[3];
                buf[BufIdx + 4] = str[4];
                buf[BufIdx + 5] = str[5];
                buf[BufIdx + 6] = str[6];
                buf[BufIdx + 7] = str[7];
            }
            else
            {
                Dat = System.BitConverter.ToInt64(buf, BufIdx);
            }
            BufIdx = BufIdx + 8;
        }

        public static void BufIO(ref byte[] buf, ref int BufIdx, DatIODirDef dir, ref UInt32 Dat)
        {
            if (dir == DatIODirDef.WRITEtoFile)
            {
                byte[] str = System.BitConverter.GetBytes(Dat);
                buf[BufIdx] = str[0];
                buf[BufIdx + 1] = str[1];
                buf[BufIdx + 2] = str[2];
                buf[BufIdx + 3] = str[3];
            }
            else
            {
                Dat = System.BitConverter.ToUInt32(buf, BufIdx);
            }
            BufIdx = BufIdx + 4;
        }

        public static void BufIO(ref byte[] buf, ref int BufIdx, DatIODirDef dir, ref Int16 Dat)
        {
            if (dir == DatIODirDef.WRITEtoFile)
            {
                byte[] str = System.BitConverter.GetBytes(Dat);
                buf[BufIdx] = str[0];
                buf[BufIdx + 1] = str[1];
            }
            else
            {
                // ToInt16 needs two bytes from BufIdx onward, or it throws.
                Dat = System.BitConverter.ToInt16(buf, BufIdx);
            }
            BufIdx = BufIdx + 2;
        }

        public static void BufIO(ref byte[] buf, ref int BufIdx, DatIODirDef dir, ref UInt16 Dat)
        {
            if (dir == DatIODirDef.WRITEtoFile)
            {
                byte[] str = System.BitConverter.GetBytes(Dat);
                buf[BufIdx] = str[0];
                buf[BufIdx + 1] = str[1];
            }
            else
            {
                Dat = System.BitConverter.ToUInt16(buf, BufIdx);
            }
            BufIdx = BufIdx + 2;
        }

        ///*******************************************************************
        public static void BufIO(ref byte[] buf, ref int BufIdx, DatIODirDef dir, ref double Dat)
        {
            if (dir == DatIODirDef.WRITEtoFile)
            {
                // The IEEE 754 bit pattern is stored as eight bytes, so the value reads back
                // exactly.
                byte[] str = System.BitConverter.GetBytes(Dat);
                buf[BufIdx] = str[0];
                buf[BufIdx + 1] = str[1];
                buf[BufIdx + 2] = str[2];
                buf[BufIdx + 3] = str[3];
                buf[BufIdx + 4] = str[4];
                buf[BufIdx + 5] = str[5];
                buf[BufIdx + 6] = str[6];
                buf[BufIdx + 7] = str[7];
            }
            else
            {
                Dat = System.BitConverter.ToDouble(buf, BufIdx);
            }
            BufIdx = BufIdx + 8;
        }

        ///*******************************************************************
        public static int BufIO(ref byte[] buf, ref int BufIdx, DatIODirDef dir, int Dat)
        {
            // Unlike the ref overloads, this one returns the value written or read, so a caller
            // can write x = BufIO(ref buf, ref idx, dir, x) for both directions.
            if (dir == DatIODirDef.WRITEtoFile)
            {
                byte[] str = System.BitConverter.GetBytes(Dat);
                buf[BufIdx] = str[0];
                buf[BufIdx + 1] = str[1];
                buf[BufIdx + 2] = str[2];
                buf[BufIdx + 3] = str[3];
            }
            else
            {
                Dat = System.BitConverter.ToInt32(buf, BufIdx);
            }
            BufIdx = BufIdx + 4;
            return (Dat);
        }

        public static byte BufIO(ref byte[] buf, ref int BufIdx, DatIODirDef dir, byte Dat = 0)
        {
            // Dat defaults to 0, so a read can leave it out; the byte is returned in either
            // direction.
            if (dir == DatIODirDef.WRITEtoFile)
            {
                buf[BufIdx] = Dat;
            }
            else
            {
                Dat = buf[BufIdx];
            }
            BufIdx = BufIdx + 1;
            return (Dat);
        }

        public static sbyte BufIO(ref byte[] buf, ref int BufIdx, DatIODirDef dir, sbyte Dat)
        {
            if (dir == DatIODirDef.WRITEtoFile)
            {
                buf[BufIdx] = (byte)Dat;
            }
            else
            {
                Dat = (sbyte)buf[BufIdx];
            }
            BufIdx = BufIdx + 1;
            return (Dat);
        }

        ///*******************************************************************
        public static bool BufIO(ref byte[] buf, ref int BufIdx, DatIODirDef dir, bool Dat)
        {
            if (dir == DatIODirDef.WRITEtoFile)
            {
                // Same one-byte encoding as the ref bool overload, so either one can read what the
                // other wrote.
                if (Dat == false) buf[BufIdx] = 0x00; else buf[BufIdx] = 0x01;
            }
            else
            {
                Byte byt = buf[BufIdx];
                if (byt == 0x00)
                    Dat = false;
                else
                    Dat = true;
            }
            BufIdx = BufIdx + 1;
            return (Dat);
        }
    }
}
