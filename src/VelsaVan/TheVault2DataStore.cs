/*
 * Stores a per-user profile in a binary file of tagged records: each is a 4-byte type, a 4-byte
 * count, and that many 4-byte values passed through the EncryptionRoutine given to the
 * constructor. nSetDataStore builds the file from profile plus machine and user identifiers in a
 * .tmp copy, then swaps it in. nLoadDataStore parses the whole file into a fresh profile through
 * nProcessDatObj. It accepts the result only if those identifiers, the version constants and the
 * write-time stamp still match, while nLoadDataStoreNoAuthentication checks only the version
 * constants. ConvertDatFile narrows every 8-byte value of a file to 4 bytes, and ConversionNeeded
 * detects that case by finding the first 8 bytes zero. Public methods do not throw; they record
 * state and LastException, and optional delegates invoked on owner drive a progress bar.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using TheVaultLib;
using EncryptionUtils;

namespace VelsaVan
{
    public class TheVault2DataStore
    {
        /// <summary>
        /// Form whose Invoke runs the progress delegates; when owner is null, or the particular
        /// delegate is null, that progress step is skipped and the operation continues.
        /// </summary>
        public Form owner;
        public DelegatePrepProgBar delPrepProgBar;
        public DelegatePrepProgBarStep delPrepProgBarStep;
        public DelegateSetProgBar delSetProgBar;
        public DelegateHideProgBar delHideProgBar;
        public DelegateIncrementProgBar delIncProgBar;

        /// <summary>
        /// Written as record 7; checkVersion rejects any loaded profile whose record 7 decodes to a
        /// different value.
        /// </summary>
        private const int datVersion = 1122;
        /// <summary>
        /// Written as record 6; every load fails unless record 6 decodes to exactly this value.
        /// </summary>
        private const int sanityCheck = 60680;
        /// <summary>
        /// Encodes each 4-byte value on write and decodes it on read; set once by the constructor.
        /// </summary>
        private EncryptionRoutine bb;
        /// <summary>
        /// len and i are fields, not locals, so nProcessDatObj and the checksum loops in both load
        /// methods share them; nSetDataStore declares its own local len.
        /// </summary>
        private int len;
        private int i;

        public Profile profile;

        /// <summary>
        /// Set to the phase in progress at the start of each public operation, and to Error
        /// together with LastException when an exception is caught; only a successful
        /// ConvertDatFile sets it back to Nothing.
        /// </summary>
        public TheVault2DataStoreState state;
        public Exception LastException;

        public string datFile = "";
        /// <summary>
        /// Byte offset reached by the last load or conversion, also the value sent to the progress
        /// bar.
        /// </summary>
        public long pos;
        /// <summary>
        /// With an empty DatFile, every public method returns at once without touching state or the
        /// disk.
        /// </summary>
        public TheVault2DataStore(EncryptionRoutine BB, string DatFile)
        {
            bb = BB;
            datFile = DatFile;
        }

        /*0 = data char array
                1 = totalusage int
                2 = checksum int
                3 = hardware id
                4 = cpu id
                5 = mac id
        */

        private int readLength(BinaryReader br)
        {
            // Rejects a count that the remaining bytes cannot hold as 4-byte values, bounding the
            // array allocation and loops by the file size; e.g. with 40 bytes left, a count of 11
            // exceeds 40/4 = 10 and throws.
            uint value = br.ReadUInt32();
            long remaining = br.BaseStream.Length - br.BaseStream.Position;
            if (value > remaining / 4)
                throw new InvalidDataException("Record length exceeds the remaining data.");
            return (int)value;
        }

        /// <summary>
        /// Reads one record body after the caller has consumed its type tag, and returns pos
        /// advanced by 4 for the count plus 4 per value read. Text records append decoded chars to
        /// a profile string; scalar records decode a single Int32.
        /// </summary>
        private long nProcessDatObj(int obj, long pos, BinaryReader br)
        {
            switch (obj)
            {
                case 0:
                    len = readLength(br);
                    pos += 4;
                    profile.data = new char[len];
                    for (i = 0; i < len; i++)
                    {
                        // Each stored value is decoded from its 4 bytes, and the first two decoded
                        // bytes become one UTF-16 char.
                        profile.data[i] = BitConverter.ToChar(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                        pos += 4;
                    }
                    break;
                case 1:
                    // Scalar counts are not passed through readLength; exactly one value is read
                    // after them whatever the count says.
                    len = (int)br.ReadUInt32();
                    pos += 4;
                    profile.totalUses = BitConverter.ToInt32(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                    pos += 4;
                    break;
                case 2:
                    len = (int)br.ReadUInt32();
                    pos += 4;
                    profile.checkSum = BitConverter.ToInt32(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                    pos += 4;
                    break;
                case 3:
                    len = readLength(br);
                    pos += 4;
                    for (i = 0; i < len; i++)
                    {
                        // Appends to whatever hdId already holds, so a file containing record 3
                        // twice yields both strings concatenated; the same holds for the other
                        // text records.
                        profile.hdId += BitConverter.ToChar(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                        pos += 4;
                    }
                    break;
                case 4:
                    len = readLength(br);
                    pos += 4;
                    for (i = 0; i < len; i++)
                    {
                        profile.cpuId += BitConverter.ToChar(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                        pos += 4;
                    }
                    break;
                case 5:
                    len = readLength(br);
                    pos += 4;
                    for (i = 0; i < len; i++)
                    {
                        profile.macId += BitConverter.ToChar(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                        pos += 4;
                    }
                    break;
                case 6:
                    // The count is read and discarded, and one value is read after it regardless.
                    br.ReadUInt32();
                    pos += 4;
                    profile.sanityCheck = BitConverter.ToInt32(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                    pos += 4;
                    break;
                case 7:
                    br.ReadUInt32();
                    pos += 4;
                    profile.datVersion = BitConverter.ToInt32(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                    pos += 4;
                    break;
                case 8:
                    br.ReadUInt32();
                    pos += 4;
                    // Record 8 is accepted here, but nSetDataStore never writes it.
                    profile.fileCheck = BitConverter.ToInt32(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                    pos += 4;
                    break;
                case 17:
                    len = readLength(br);
                    pos += 4;
                    for (i = 0; i < len; i++)
                    {
                        profile.username += BitConverter.ToChar(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                        pos += 4;
                    }
                    break;
                case 18:
                    len = readLength(br);
                    pos += 4;
                    for (i = 0; i < len; i++)
                    {
                        // Record 18 values are read only to step past them; nothing is stored.
                        // Record 21 below is handled the same way.
                        br.ReadInt32();
                        pos += 4;
                    }
                    break;
                case 19:
                    // Convert.ToInt32 throws OverflowException for counts above int.MaxValue,
                    // whereas the plain casts in cases 1 and 2 wrap instead.
                    len = Convert.ToInt32(br.ReadUInt32());
                    pos += 4;
                    // dateWritten holds the getDateWritten stamp that nLoadDataStore compares with
                    // the file's last write time.
                    profile.dateWritten = BitConverter.ToInt32(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                    pos += 4;
                    break;
                case 20:
                    len = readLength(br);
                    pos += 4;
                    for (i = 0; i < len; i++)
                    {
                        profile.pinNbr += BitConverter.ToChar(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                        pos += 4;
                    }
                    break;
                case 21:
                    len = readLength(br);
                    pos += 4;
                    for (i = 0; i < len; i++)
                    {
                        br.ReadInt32();
                        pos += 4;
                    }
                    break;
                case 22:
                    len = readLength(br);
                    pos += 4;
                    for (i = 0; i < len; i++)
                    {
                        profile.domain += BitConverter.ToChar(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                        pos += 4;
                    }
                    break;
                default:
                    len = (int)br.ReadUInt32();
                    pos += len * 4;
                    break;
            }
            return pos;
        }

        /// <summary>
        /// Reports whether the first 8 bytes of the file read as a zero Int64. In the 4-byte
        /// layout, those bytes are the type 0 tag and the data count, so they are zero only when
        /// the data array is empty. A missing file, or one shorter than 8 bytes, sets Error and
        /// returns false.
        /// </summary>
        public bool ConversionNeeded()
        {
            if (datFile == "") return false;

            StreamReader sr = null;
            BinaryReader br = null;

            try
            {
                long lengthCheck = -1;
                bool conv = false;

                sr = new StreamReader(datFile);
                br = new BinaryReader(sr.BaseStream);
                lengthCheck = br.ReadInt64();

                if (lengthCheck == 0x00)
                {
                    conv = true;
                }
                else
                {
                    conv = false;
                }

                try { br.Close(); }
                catch { }
                try { sr.Close(); }
                catch { }

                return conv;
            }
            catch (Exception ex)
            {
                try { sr.Close(); }
                catch { }
                state = TheVault2DataStoreState.Error;
                LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Reads the file as consecutive Int64 values and writes each as a UInt32 into datFile.new,
        /// halving its size, then deletes the original and renames the copy. Convert.ToUInt32
        /// throws for negative values or values above uint.MaxValue, and a length not divisible by
        /// 8 makes the last ReadInt64 throw. Either error goes to the outer catch before the
        /// original is deleted.
        /// </summary>
        public bool ConvertDatFile()
        {
            if (datFile == "") return false;
            state = TheVault2DataStoreState.Convert;

            StreamReader sr = null;
            BinaryReader br = null;
            long buffLong = -1;
            pos = -1;
            long lengthBuff = -1;

            StreamWriter sw = null;
            BinaryWriter bw = null;

            try
            {
                sr = new StreamReader(datFile);
                br = new BinaryReader(sr.BaseStream);
                pos = 0;
                // Progress is measured in bytes of the source file, advancing 8 per step.
                lengthBuff = sr.BaseStream.Length;

                sw = new StreamWriter(datFile + ".new", false);
                bw = new BinaryWriter(sw.BaseStream);

                if ((owner != null) && (delPrepProgBar != null))
                    owner.Invoke(delPrepProgBar, new object[] { lengthBuff});
                while (pos < lengthBuff)
                {
                    buffLong = br.ReadInt64();
                    pos += 8;

                    bw.Write(Convert.ToUInt32(buffLong));

                    if ((owner != null) && (delSetProgBar != null))
                        owner.Invoke(delSetProgBar, new object[] {pos});
                }

                if ((owner != null) && (delHideProgBar != null))
                    owner.Invoke(delHideProgBar);

                // Readers and writers are closed first so neither file is still held open when it
                // is deleted and moved.
                try { br.Close(); }
                catch { }
                try { sr.Close(); }
                catch { }

                try { bw.Close(); }
                catch { }
                try { sw.Close(); }
                catch { }

                // Delete and Move failures are reported separately; if Delete succeeded and Move
                // failed, only datFile.new remains on disk.
                try { File.Delete(datFile); }
                catch (Exception ex) 
                {
                    state = TheVault2DataStoreState.Error;
                    LastException = ex;
                    return false;
                }
                try { File.Move(datFile + ".new", datFile); }
                catch (Exception ex) 
                {
                    state = TheVault2DataStoreState.Error;
                    LastException = ex;
                    return false;
                }
                state = TheVault2DataStoreState.Nothing;
                return true;
            }
            catch (Exception ex)
            {
                try { br.Close(); }
                catch { }
                try { sr.Close(); }
                catch { }

                try { bw.Close(); }
                catch { }
                try { sw.Close(); }
                catch { }

                state = TheVault2DataStoreState.Error;
                LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Loads datFile into a fresh profile and returns true only if it parses and matches this
        /// machine and user. The checks are MAC address, volume serial of drive C, CPU id, current
        /// user name, a non-empty PIN, non-empty data, the version constants and the write-time
        /// stamp. A mismatch returns false without setting Error; only exceptions do.
        /// </summary>
        public bool nLoadDataStore()
        {
            if (datFile == "") return false;
            state = TheVault2DataStoreState.Read;

            StreamReader sr = null;
            BinaryReader br = null;
            byte[] fileBuffer = null;
            MemoryStream ms = null;

            int type = -1;
            pos = 0;
            long lengthBuff = 0;
            char[] buffer = null;

            profile = new Profile();
            GetInfo GI = null;

            try
            {
                sr = new StreamReader(datFile);
                br = new BinaryReader(sr.BaseStream);

                // The whole file is copied into memory and the file is closed before parsing, so
                // the file is not held open while records are processed.
                fileBuffer = new byte[(int)br.BaseStream.Length];
                br.Read(fileBuffer, 0, (int)br.BaseStream.Length);

                try
                {
                    sr.Close();
                    br.Close();
                }
                catch { }

                ms = new MemoryStream(fileBuffer, 0, fileBuffer.Length);
                br = new BinaryReader(ms);

                lengthBuff = fileBuffer.Length;

                if ((owner != null) && (delPrepProgBar != null))
                        owner.Invoke(delPrepProgBar, new object[] {lengthBuff });
                while (pos < lengthBuff)
                {
                    // Every record starts with a 4-byte type tag; nProcessDatObj consumes the rest
                    // and returns the new offset, which ends the loop once it reaches the buffer
                    // length.
                    type = br.ReadInt32();
                    pos += 4;
                    pos = nProcessDatObj(type, pos, br);

                    if ((owner != null) && (delSetProgBar != null))
                        owner.Invoke(delSetProgBar, new object[] { pos });
                }

                if ((owner != null) && (delHideProgBar != null))
                    owner.Invoke(delHideProgBar);

                //see if it matches hard drive id
                if (GI == null) GI = new GetInfo();
                if (profile.macId != GI.GetMACAddress()) return false;
                if (profile.hdId != GI.GetVolumeSerial("C")) return false;
                if (profile.cpuId != GI.GetCPUId()) return false;
                if (profile.username != Environment.UserName) return false;
                if (profile.pinNbr == "") return false;
                if (profile.data.Length == 0) return false;

                if (!checkVersion()) return false;

                // The stamp in record 19 must equal the file's last write time reduced to day,
                // month, hour and minute, so a file touched later fails this check.
                FileInfo fi = new FileInfo(datFile);
                DateTime fileDateTime = fi.LastWriteTime;
                uint fileDate = getDateWritten(fileDateTime);

                if (fileDate != profile.dateWritten) return false;

                // checkSumArray holds the UTF-16 code of each decimal character of checkSum; e.g.
                // 407 gives "407" and so 52, 48, 55, and a negative value starts with 45 for the
                // minus sign.
                buffer = profile.checkSum.ToString().ToCharArray();
                profile.checkSumArray = new int[buffer.Length];
                for (i = 0; i < buffer.Length; i++)
                {
                    profile.checkSumArray[i] = Convert.ToInt32(buffer[i]);
                }

                try { br.Close(); }
                catch { }
                try { ms.Close(); }
                catch { }

                fileBuffer = null;
                return true;
            }
            catch (Exception ex)
            {
                try { sr.Close(); }
                catch { }
                try { ms.Close(); }
                catch { }
                try { br.Close(); }
                catch { }

                state = TheVault2DataStoreState.Error;
                LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Uses the same parse as nLoadDataStore but accepts any file whose version and sanity
        /// records match, without comparing machine, user, PIN, data or write time.
        /// </summary>
        public bool nLoadDataStoreNoAuthentication()
        {
            if (datFile == "") return false;
            state = TheVault2DataStoreState.Read;

            StreamReader sr = null;
            BinaryReader br = null;
            byte[] fileBuffer = null;
            MemoryStream ms = null;

            int type = -1;
            pos = 0;
            long lengthBuff = 0;
            char[] buffer = null;

            profile = new Profile();

            try
            {
                sr = new StreamReader(datFile);
                br = new BinaryReader(sr.BaseStream);

                fileBuffer = new byte[(int)br.BaseStream.Length];
                br.Read(fileBuffer, 0, (int)br.BaseStream.Length);

                try
                {
                    sr.Close();
                    br.Close();
                }
                catch { }

                ms = new MemoryStream(fileBuffer, 0, fileBuffer.Length);
                br = new BinaryReader(ms);

                lengthBuff = fileBuffer.Length;

                if ((owner != null) && (delPrepProgBar != null))
                    owner.Invoke(delPrepProgBar, new object[] { lengthBuff });
                while (pos < lengthBuff)
                {
                    type = br.ReadInt32();
                    pos += 4;
                    pos = nProcessDatObj(type, pos, br);

                    if ((owner != null) && (delSetProgBar != null))
                        owner.Invoke(delSetProgBar, new object[] { pos });
                }

                if ((owner != null) && (delHideProgBar != null))
                    owner.Invoke(delHideProgBar);

                if (!checkVersion()) return false;
                
                buffer = profile.checkSum.ToString().ToCharArray();
                profile.checkSumArray = new int[buffer.Length];
                for (i = 0; i < buffer.Length; i++)
                {
                    profile.checkSumArray[i] = Convert.ToInt32(buffer[i]);
                }

                try { br.Close(); }
                catch { }
                try { ms.Close(); }
                catch { }

                fileBuffer = null;
                return true;
            }
            catch (Exception ex)
            {
                try { sr.Close(); }
                catch { }
                try { ms.Close(); }
                catch { }
                try { br.Close(); }
                catch { }

                state = TheVault2DataStoreState.Error;
                LastException = ex;
                return false;
            }
        }

        /// <summary>
        /// Stamp for the current local time, used when writing record 19.
        /// </summary>
        private uint getDateWritten()
        {
            return getDateWritten(DateTime.Now);
        }

        /// <summary>
        /// Builds a decimal number from the day (unpadded), then two-digit month, hour and minute.
        /// E.g. 5 March 14:07 gives "5"+"03"+"14"+"07" = 5031407, and 31 December 23:59 gives
        /// 31122359, which fits in a uint. Seconds are dropped, so writes within the same minute
        /// share one stamp.
        /// </summary>
        private uint getDateWritten(DateTime dt)
        {
            string tmpString = "";
            string calcDate = "";

            uint intTimeDay = (uint)dt.Day;
            tmpString = intTimeDay.ToString();
            calcDate += tmpString;

            intTimeDay = (uint)dt.Month;
            tmpString = intTimeDay.ToString();
            if (intTimeDay < 10)
                tmpString = "0" + tmpString;

            calcDate += tmpString;

            intTimeDay = (uint)dt.Hour;
            tmpString = intTimeDay.ToString();
            if (intTimeDay < 10)
                tmpString = "0" + tmpString;

            calcDate += tmpString;

            intTimeDay = (uint)dt.Minute;
            tmpString = intTimeDay.ToString();
            if (intTimeDay < 10)
                tmpString = "0" + tmpString;

            calcDate += tmpString;

            uint retVal = Convert.ToUInt32(calcDate);
            return retVal;
        }

        /// <summary>
        /// True only when record 7 equals datVersion and record 6 equals sanityCheck; both load
        /// methods call it after parsing.
        /// </summary>
        private bool checkVersion()
        {
            int recVal = profile.datVersion;
            if (recVal == datVersion)
            {
                if (profile.sanityCheck == sanityCheck)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Writes the current profile plus the machine and user identifiers as tagged records into
        /// datFile.tmp, then replaces datFile with it. The reader matches records by tag, not by
        /// position. Exceptions set Error and LastException and return normally; datFile is
        /// replaced only after every record has been written.
        /// </summary>
        public void nSetDataStore()
        {
            if (datFile == "") return;
            state = TheVault2DataStoreState.Write;

            StreamWriter sw = null;
            BinaryWriter bw = null;
            GetInfo GI = null;
            char[] buffer = null;

            try
            {
                GI = new GetInfo();
                sw = new StreamWriter(datFile + ".tmp", false);
                bw = new BinaryWriter(sw.BaseStream);

                // The progress range is set to 110, and the bar is stepped once after each record
                // written.
                if ((owner != null) && (delPrepProgBar != null))
                    owner.Invoke(delPrepProgBar, new object[] { 110 });


                // Tag 0 opens the data record; its count follows, then one encoded value per char.
                bw.Write((UInt32)0x00);

                //put in data array
                bw.Write((UInt32)profile.data.Length);
                int len = profile.data.Length;
                for (i = 0; i < len; i++)
                {
                    // BitConverter.ToUInt32 needs at least four bytes from encode, which is given
                    // the two bytes of one char.
                    bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(profile.data[i])), 0));
                }

                if ((owner != null) && (delIncProgBar != null))
                    owner.Invoke(delIncProgBar);

                bw.Write((UInt32)1);
                // Scalar records carry a count of 1 followed by one encoded Int32, matching what
                // nProcessDatObj reads.
                bw.Write((UInt32)1);
                bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(profile.totalUses)), 0));

                if ((owner != null) && (delIncProgBar != null))
                    owner.Invoke(delIncProgBar);

                bw.Write((UInt32)2);
                bw.Write((UInt32)1);
                bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(profile.checkSum)), 0));

                if ((owner != null) && (delIncProgBar != null))
                    owner.Invoke(delIncProgBar);

                //do hard drive id
                bw.Write((UInt32)3);
                buffer = GI.GetVolumeSerial("c").ToCharArray();
                bw.Write((UInt32)buffer.Length);
                for (i = 0; i < buffer.Length; i++)
                {
                    bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(buffer[i])), 0));
                }

                if ((owner != null) && (delIncProgBar != null))
                    owner.Invoke(delIncProgBar);

                //do cpu id
                buffer = GI.GetCPUId().ToCharArray();
                bw.Write((UInt32)4);
                bw.Write((UInt32)buffer.Length);
                for (i = 0; i < buffer.Length; i++)
                {
                    bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(buffer[i])), 0));
                }

                if ((owner != null) && (delIncProgBar != null))
                    owner.Invoke(delIncProgBar);

                //do mac id
                buffer = GI.GetMACAddress().ToCharArray();
                bw.Write((UInt32)5);
                bw.Write((UInt32)buffer.Length);
                for (i = 0; i < buffer.Length; i++)
                {
                    bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(buffer[i])), 0));
                }

                if ((owner != null) && (delIncProgBar != null))
                    owner.Invoke(delIncProgBar);

                //do sanity check
                bw.Write((UInt32)6);
                bw.Write((UInt32)1);
                bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(sanityCheck)), 0));

                if ((owner != null) && (delIncProgBar != null))
                    owner.Invoke(delIncProgBar);

                bw.Write((UInt32)7);
                bw.Write((UInt32)1);
                bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(datVersion)), 0));

                if ((owner != null) && (delIncProgBar != null))
                    owner.Invoke(delIncProgBar);

                //do domain
                bw.Write((UInt32)22);
                // The domain goes into record 22; nothing on the load path compares it.
                bw.Write((UInt32)Environment.UserDomainName.Length);
                buffer = Environment.UserDomainName.ToCharArray();
                for (i = 0; i < buffer.Length; i++)
                {
                    bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(buffer[i])), 0));
                }

                if ((owner != null) && (delIncProgBar != null))
                    owner.Invoke(delIncProgBar);

                // nLoadDataStore requires this record to equal Environment.UserName at load time.
                bw.Write((UInt32)17);
                bw.Write((UInt32)Environment.UserName.Length);
                buffer = Environment.UserName.ToCharArray();
                for (i = 0; i < buffer.Length; i++)
                {
                    bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(buffer[i])), 0));
                }

                if ((owner != null) && (delIncProgBar != null))
                    owner.Invoke(delIncProgBar);

                //do pin number
                buffer = profile.pinNbr.ToCharArray();
                bw.Write((UInt32)20);
                bw.Write((UInt32)buffer.Length);
                for (i = 0; i < buffer.Length; i++)
                {
                    bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(buffer[i])), 0));
                }

                if ((owner != null) && (delIncProgBar != null))
                    owner.Invoke(delIncProgBar);

                // When fewer than 5 seconds remain in the current minute, it waits into the next
                // minute before stamping, so the minute stored in record 19 is more likely to
                // match the file's last write time after the close and move below; e.g. at second
                // 57 it sleeps 3 seconds.
                if (60 - DateTime.Now.Second < 5)
                {
                    Thread.Sleep((60 - DateTime.Now.Second) * 1000);
                }

                //date written
                bw.Write((UInt32)19);
                bw.Write((UInt32)1);
                uint calcDate = getDateWritten();
                bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(calcDate)), 0));

                if ((owner != null) && (delIncProgBar != null))
                    owner.Invoke(delIncProgBar);

                if ((owner != null) && (delHideProgBar != null))
                    owner.Invoke(delHideProgBar);

                // The writers are flushed and closed before the swap so the temporary file is
                // complete and no longer open when it is moved.
                try { bw.Flush(); bw.Close(); }
                catch { }
                try { sw.Flush(); sw.Close(); }
                catch { }

                // File.Move does not overwrite an existing target, so any existing datFile is
                // deleted first.
                if (File.Exists(datFile))
                    File.Delete(datFile);

                File.Move(datFile + ".tmp", datFile);
            }
            catch (Exception ex)
            {
                // On failure the writers are closed, and the temporary file is left behind.
                try { bw.Close(); }
                catch { }
                try { sw.Close(); }
                catch { }

                state = TheVault2DataStoreState.Error;
                LastException = ex;
            }
        }
    }
}
