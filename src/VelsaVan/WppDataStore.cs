using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using EncryptionUtils;
using TheVaultLib;

namespace VelsaVan
{
    public class WppDataStore
    {
        EncryptionUtils.EncryptionRoutine bb;

        int datVersion = 1120;
        int sanityCheck = 60680;
        public string datFile = "";
        private int len;
        private int i;

        public Form owner = null;
        public DelegatePrepProgBar delPrepProgBar = null;
        public DelegatePrepProgBarStep delPrepProgBarStep = null;
        public DelegateSetProgBar delSetProgBar = null;
        public DelegateHideProgBar delHideProgBar = null;
        public DelegateIncrementProgBar delIncProgBar = null;

        public Profile profile;
        public long pos = 0;
        public WppDataStoreState state;
        public Exception LastException;


        public WppDataStore(EncryptionRoutine BB, string DatFile)
        {
            bb = BB;
            datFile = DatFile;
        }


        /// <summary>
        /// Each record after its int32 tag is a uint32 count followed by that many 4-byte values,
        /// each run through bb.decode. Returns the byte offset just past the record. For example, a
        /// 3-character id adds 4 + 3 * 4 = 16 to pos.
        /// </summary>
        private long nProcessDatObj(int obj, long pos, BinaryReader br)
        {
            switch (obj)
            {
                case 0: // Data mass
                    {
                        len = (int)br.ReadUInt32();
                        pos = pos + 4;
                        profile.data = new char[len];
                        for (i = 0; i < len; i++)
                        {
                            // Only the first two decoded bytes become the char, so each character
                            // takes four bytes on disk.
                            profile.data[i] = BitConverter.ToChar(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                            pos += 4;
                        }
                    }
                    break;
                case 1: // Total Uses Data Mass
                    {
                        // one data element
                        len = (int)br.ReadUInt32();
                        pos = pos + 4;
                        profile.totalUses = BitConverter.ToInt32(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                        pos = pos + 4;
                    }
                    break;
                case 2: // Check Sum Str Mass
                    {
                        // one data element
                        len = (int)br.ReadUInt32();
                        pos = pos + 4;
                        profile.checkSum = BitConverter.ToInt32(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                        pos = pos + 4;
                    }
                    break;
                case 3: // HD ID array
                    {
                        len = Convert.ToInt32(br.ReadUInt32());
                        pos = pos + 4;
                        for (i = 0; i < len; i++)
                        {
                            // profile is freshly created before loading, so hdId starts as null.
                            // In C#, null plus a char gives a one-character string, so appending
                            // from null is fine.
                            profile.hdId = profile.hdId + BitConverter.ToChar(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                            pos = pos + 4;
                        }
                    }
                    break;
                case 4: // CPU ID array
                    {
                        len = Convert.ToInt32(br.ReadUInt32());
                        pos = pos + 4;
                        for (i = 0; i < len; i++)
                        {
                            profile.cpuId = profile.cpuId + BitConverter.ToChar(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                            pos = pos + 4;
                        }
                    }
                    break;
                case 5: // MAC Addr Array
                    {
                        len = Convert.ToInt32(br.ReadUInt32());
                        pos = pos + 4;
                        for (i = 0; i < len; i++)
                        {
                            profile.macId = profile.macId + BitConverter.ToChar(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                            pos = pos + 4;
                        }
                    }
                    break;
                case 6:  // SanityCheck
                    {
                        // Tags 6, 7 and 8 have their count read and discarded, and exactly one
                        // value is always read after it.
                        br.ReadUInt32();
                        pos = pos + 4;
                        profile.sanityCheck = BitConverter.ToInt32(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                        pos = pos + 4;
                    }
                    break;
                case 7:  // DatVersion
                    {
                        br.ReadUInt32();
                        pos = pos + 4;
                        profile.datVersion = BitConverter.ToInt32(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                        pos = pos + 4;
                    }
                    break;
               
                case 8:  // FileCheck
                    {
                        br.ReadUInt32();
                        pos = pos + 4;
                        profile.fileCheck = BitConverter.ToInt32(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                        pos = pos + 4;
                    }
                    break;

                case 17:  // Username
                    {
                        len = Convert.ToInt32(br.ReadUInt32());
                        pos = pos + 4;
                        for (i = 0; i < len; i++)
                        {
                            profile.username = profile.username + BitConverter.ToChar(bb.decode(BitConverter.GetBytes(br.ReadUInt32())), 0);
                            pos = pos + 4;
                        }
                    }
                    break;

                default:
                    {
                        // do nothing, unknown element, move into it based on
                        // the byte lenth it says it is
                        len = (int)br.ReadUInt32();
                        pos += (4 * len);
                    }
                    break;
            }
            return pos;
        }

        /// <summary>
        /// An old-layout file is recognised only by its first 8 bytes reading as zero.
        /// </summary>
        public bool ConversionNeeded()
        {
            // Data is being stored in a dat file in the hidden folder we need to find out 
            //if that dat file is in the old format.
            if (datFile == "")
            {
                return false;
            }

            // datFile exists lets read it in
            StreamReader sr = null;
            BinaryReader br = null;
            Int64 tmp = -1;
            Boolean conv = false;

            // our reading vars
            try
            {
                sr = new StreamReader(datFile);
                br = new BinaryReader(sr.BaseStream);

                // will look at 8 bytes, determining if this is an old data mass or a new obj and if we must convert it o a new one
                tmp = br.ReadInt64();

                // if old data mass is version #
                // if old if new conversion is needed -- set conv to true
                if (tmp == 0)
                {
                    conv = true;
                }
                else
                {
                    conv = false;
                }

                // close it out
                try
                {
                    br.Close();
                }
                catch { }
                try
                {
                    sr.Close();
                }
                catch { }

                return conv;
            }
            catch (Exception exp)
            {
                state = WppDataStoreState.Error;
                LastException = exp;
                return false;
            }
        }

        /// <summary>
        /// Rewrites each 8-byte value of the old layout as a 4-byte uint, so the file halves in
        /// size. For example, 24 bytes in gives 12 bytes out. The result goes to datFile + ".new"
        /// and only replaces datFile once the whole file has been read.
        /// </summary>
        public bool ConvertDatFile()
        {
            if (datFile == "")
            {
                return false;
            }
            state = WppDataStoreState.Convert;

            StreamReader sr = null;
            BinaryReader br = null;
            Int64 tmp = -1;
            pos = -1;
            Int64 fileLen = -1;

            // our reading vars
            FileInfo fi = null;

            StreamWriter sw = null;
            BinaryWriter bw = null;

            try
            {
                sr = new StreamReader(datFile);
                br = new BinaryReader(sr.BaseStream);
                pos = 0;

                fi = new FileInfo(datFile);
                fileLen = fi.Length;

                // open our output stream up
                sw = new StreamWriter(datFile + ".new", false);
                bw = new BinaryWriter(sw.BaseStream);

                if (owner != null && delPrepProgBar != null)
                {
                    owner.Invoke(delPrepProgBar, fileLen);
                }

                // A length that is not a multiple of 8 makes ReadInt64 throw at the tail. The
                // catch then runs, setting state to Error and returning false.
                while (pos < fileLen)
                {
                    // read and put out file
                    tmp = br.ReadInt64();
                    pos += 8;
                    // Convert.ToUInt32 throws OverflowException for negative values or values
                    // above uint.MaxValue, which also ends in the catch.
                    bw.Write(Convert.ToUInt32(tmp));

                    if (owner != null && delSetProgBar != null)
                    {
                        // Invoke runs the delegate on the owner's UI thread and blocks until it
                        // returns, so each step waits for the window.
                        owner.Invoke(delSetProgBar, pos);
                    }
                }

                // Hide
                if (owner != null && delHideProgBar != null)
                {
                    owner.Invoke(delHideProgBar);
                }

                // close it up
                try
                {
                    br.Close();
                }
                catch { }
                try
                {
                    sr.Close();
                }
                catch { }
                try
                {
                    bw.Close();
                }
                catch { }
                try
                {
                    sw.Close();
                }
                catch { }

                // delete datFile and rename file.new to dat
                try
                {
                    // Both streams are closed above before this, because the delete and the move
                    // need the file handles released.
                    File.Delete(datFile);
                }
                catch (Exception exp)
                {
                    state = WppDataStoreState.Error;
                    LastException = exp;
                    return false;
                }
                try
                {
                    File.Move(datFile + ".new", datFile);
                }
                catch (Exception exp2)
                {
                    state = WppDataStoreState.Error;
                    LastException = exp2;
                    return false;
                }

                state = WppDataStoreState.Nothing;
                return true;
            }
            catch (Exception exp3)
            {
                try
                {
                    br.Close();
                }
                catch { }
                try
                {
                    sr.Close();
                }
                catch { }
                try
                {
                    bw.Close();
                }
                catch { }
                try
                {
                    sw.Close();
                }
                catch { }
                state = WppDataStoreState.Error;
                LastException = exp3;
                return false;
            }
        }

        /// <summary>
        /// Replaces profile with a new one on every call. After a failure, profile holds only the
        /// records read before the exception, and state is Error.
        /// </summary>
        public void nLoadDataStore()
        {
            if (datFile == "")
            {
                return;
            }

            state = WppDataStoreState.Read;

            StreamReader sr = null;
            BinaryReader br = null;
            byte[] ms = null;
            MemoryStream mem = null;
            int obj = -1;

            long tmpLen = 0;

            pos = 0;
            profile = new Profile();

            try
            {
                // instance our reading datFile object
                sr = new StreamReader(datFile);
                br = new BinaryReader(sr.BaseStream);

                // gotta dump the whole file into memory and process it as objs,
                // cause after fixing the way we write files the reader no longer just 
                // reads it out in straight bytes inside the BinaryReader sometime will return
                // unreadable errors of End of Stream while the file is obviously larger and not at
                // it's end, therefore we'll read it out into a MemoryStream first then read from
                // there, think we can still detect EoS if we have too - right now we don't cause
                // we dunno what the error is, just that it throws it
                ms = new byte[(int)br.BaseStream.Length];
                br.Read(ms, 0, (int)br.BaseStream.Length);

                // close it all down
                try
                {
                    sr.Close();
                    br.Close();
                }
                catch { }

                // re-open the Mem file
                mem = new MemoryStream(ms, 0, ms.Length);
                br = new BinaryReader(mem);


                tmpLen = ms.Length;

                if (owner != null && delPrepProgBar != null)
                {
                    owner.Invoke(delPrepProgBar, tmpLen);
                }

                // pos counts bytes consumed and must match what nProcessDatObj actually reads, or
                // the loop stops early or reads past the end.
                while (pos < tmpLen)
                {
                    // object/data split up
                    obj = br.ReadInt32();
                    pos += 4;

                    pos = nProcessDatObj(obj, pos, br);

                    if (owner != null && delSetProgBar != null)
                    {
                        owner.Invoke(delSetProgBar, pos);
                    }
                }

                // Hide
                if (owner != null && delHideProgBar != null)
                {
                    owner.Invoke(delHideProgBar);
                }

                // close it all down
                try
                {
                    br.Close();
                }
                catch { }
                try
                {
                    mem.Close();
                }
                catch { }

                ms = null;
            }
            catch (Exception exp)
            {
                try
                {
                    sr.Close();
                }
                catch { }
                try
                {
                    mem.Close();
                }
                catch { }
                try
                {
                    br.Close();
                }
                catch { }

                state = WppDataStoreState.Error;
                LastException = exp;
            }
        }

        /// <summary>
        /// Writes records in a fixed order: tags 0, 1, 2, 3, 4, 5, 6, 7, 17. Tag 8 is never
        /// written, so fileCheck is absent from files saved here. The store's own sanityCheck and
        /// datVersion fields are written, not the values loaded into profile.
        /// </summary>
        public void nSetDataStore()
        {
            if (datFile == "")
            {
                return;
            }
            // have to delete datFile and recreate it on every write
            // cause the BinaryWriter writes - 1 character with - 1 byte ???!? and there
            // is no way to reset the stream pos or seek back to a point to overrite
            // anything so this is the only way - even though its sloppy.

            state = WppDataStoreState.Write;

            StreamWriter sw = null;
            BinaryWriter bw = null;
            GetInfo gi = null;
            char[] lid = null;

            try
            {
                gi = new GetInfo();

                // Data is being stored in a dat file in the hidden folder.
                sw = new StreamWriter(datFile + ".tmp", false);
                bw = new BinaryWriter(sw.BaseStream);

                if (owner != null && delPrepProgBarStep != null)
                {
                    // The nine increments below, one per record, at a step of 10 add up to the 90
                    // passed here.
                    owner.Invoke(delPrepProgBarStep, 90, 10);
                }

                // data mass
                // obj type : 0 -- Data
                // byte length of obj
                // bytes in obj
                bw.Write(0);
                // profile.data must be set before saving, or the null Length throws and the save
                // ends with state Error.
                bw.Write(Convert.ToUInt32(profile.data.Length));
                for (i = 0; i < profile.data.Length; i++)
                {
                    bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(profile.data[i])), 0));
                }

                // Increment
                if (owner != null && delIncProgBar != null)
                {
                    owner.Invoke(delIncProgBar);
                }


                // Total Uses
                bw.Write(1); // obj type : 1
                bw.Write(1); // byte length of obj
                bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(profile.totalUses)), 0));

                // Increment
                if (owner != null && delIncProgBar != null)
                {
                    owner.Invoke(delIncProgBar);
                }

                // checkSum
                bw.Write(2); // obj type : 2
                bw.Write(1); // byte length of obj
                bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(profile.checkSum)), 0));

                // Increment
                if (owner != null && delIncProgBar != null)
                {
                    owner.Invoke(delIncProgBar);
                }

                // serialCode
                bw.Write(3); // obj type : 3
                // Tags 3 to 5 are written from the current machine through GetInfo, not copied
                // from profile, so a save rebinds the file to this machine.
                lid = gi.GetVolumeSerial("c").ToCharArray();
                bw.Write(Convert.ToUInt32(lid.Length)); // byte length of obj
                for (i = 0; i < lid.Length; i++)
                {
                    bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(lid[i])), 0));
                }

                // Increment
                if (owner != null && delIncProgBar != null)
                {
                    owner.Invoke(delIncProgBar);
                }

                // cpuID
                lid = gi.GetCPUId().ToCharArray();
                bw.Write(4); // obj type : 4
                bw.Write(Convert.ToUInt32(lid.Length));  // byte length of obj
                for (i = 0; i < lid.Length; i++)
                {
                    bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(lid[i])), 0));
                }

                // Increment
                if (owner != null && delIncProgBar != null)
                {
                    owner.Invoke(delIncProgBar);
                }

                // macId
                lid = gi.GetMACAddress().ToCharArray();
                bw.Write(5); // obj type : 5
                bw.Write(Convert.ToUInt32(lid.Length)); // byte length of obj
                for (i = 0; i < lid.Length; i++)
                {
                    bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(lid[i])), 0));
                }

                // Increment
                if (owner != null && delIncProgBar != null)
                {
                    owner.Invoke(delIncProgBar);
                }

                // sanityCheck
                bw.Write(6);
                bw.Write(1); // byte length of obj
                bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(sanityCheck)), 0));

                // Increment
                if (owner != null && delIncProgBar != null)
                {
                    owner.Invoke(delIncProgBar);
                }

                // datVersion
                bw.Write(7);
                bw.Write(1); // byte length of obj
                bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(datVersion)), 0));

                // Increment
                if (owner != null && delIncProgBar != null)
                {
                    owner.Invoke(delIncProgBar);
                }

                // Username -- New Logon avoidance
                bw.Write(17);
                // The count is the character count, and each character is written as one 4-byte
                // value. For example, a 5-letter name gives a 4 + 5 * 4 = 24-byte record body.
                bw.Write((uint)System.Environment.UserName.Length); // byte length of obj
                lid = System.Environment.UserName.ToCharArray();
                for (i = 0; i < System.Environment.UserName.Length; i++)
                {
                    bw.Write(BitConverter.ToUInt32(bb.encode(BitConverter.GetBytes(lid[i])), 0));
                }

                // Increment
                if (owner != null && delIncProgBar != null)
                {
                    owner.Invoke(delIncProgBar);
                }

                // Hide
                if (owner != null && delHideProgBar != null)
                {
                    owner.Invoke(delHideProgBar);
                }

                // close it all down
                try
                {
                    bw.Flush();
                    bw.Close();
                }
                catch { }
                try
                {
                    sw.Flush();
                    sw.Close();
                }
                catch { }

                // delete the old version
                if (File.Exists(datFile))
                {
                    File.Delete(datFile);
                }

                // rename this version
                File.Move(datFile + ".tmp", datFile);
            }
            catch (Exception exp)
            {
                try
                {
                    bw.Close();
                }
                catch { }
                try
                {
                    sw.Close();
                }
                catch { }

                state = WppDataStoreState.Error;
                LastException = exp;
            }
        }
    }
}
