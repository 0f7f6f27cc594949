/*
 * Keeps a list of byte arrays in memory and mirrors it into one file per store name.
 * openRecordStore picks the folder and creates an empty file when asked to, then the constructor
 * reads back each stored record. Record ids are list positions plus one, so id n lives at
 * records[n - 1]. addRecord and setRecord copy the caller's bytes, change the list, then rewrite
 * the whole file through save, so after such a call returns the file matches the list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace javax.microedition.rms
{
    /// <summary>
    /// A named list of byte records, ids from 1, kept in a file of the storage folder
    /// (XNA_SAVE_DIR, else SaveData beside the program). Every change is written at once.
    /// </summary>
    public class RecordStore
    {
        private readonly string path;
        private readonly List<byte[]> records = new List<byte[]>();

        private RecordStore(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
                {
                    while (r.BaseStream.Position < r.BaseStream.Length)
                    {
                        // The file is a run of entries, each a 4-byte little-endian length written
                        // by BinaryWriter followed by that many bytes; a 3-byte record takes 7
                        // bytes of file.
                        records.Add(r.ReadBytes(r.ReadInt32()));
                    }
                }
            }
        }

        public static RecordStore openRecordStore(string name, bool createIfNecessary)
        {
            string dir = Environment.GetEnvironmentVariable("XNA_SAVE_DIR");
            if (string.IsNullOrEmpty(dir))
            {
                dir = Path.Combine(AppContext.BaseDirectory, "SaveData");
            }
            string file = Path.Combine(dir, name + ".rms");
            if (!File.Exists(file))
            {
                if (!createIfNecessary)
                {
                    throw new FileNotFoundException("No record store " + name, file);
                }
                Directory.CreateDirectory(dir);
                // An empty file reads back as a store with no records.
                File.WriteAllBytes(file, new byte[0]);
            }
            return new RecordStore(file);
        }

        private void save()
        {
            // File.Create truncates, so every save rewrites all records rather than appending the
            // changed one.
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                foreach (byte[] rec in records)
                {
                    w.Write(rec.Length);
                    w.Write(rec);
                }
            }
        }

        public int addRecord(byte[] data, int offset, int numBytes)
        {
            records.Add(copy(data, offset, numBytes));
            save();
            // The new record is last, so its id equals the count: adding to a store of 2 records
            // returns 3, the value getNextRecordID gave before the call.
            return records.Count;
        }

        /// <summary>
        /// Replaces record id; an id that was never added throws.
        /// </summary>
        public void setRecord(int id, byte[] data, int offset, int numBytes)
        {
            if (id < 1 || id > records.Count)
            {
                throw new ArgumentOutOfRangeException("id", "no record " + id);
            }
            records[id - 1] = copy(data, offset, numBytes);
            save();
        }

        /// <summary>
        /// A copy of record id, or null when there is no such record.
        /// </summary>
        public byte[] getRecord(int id)
        {
            if (id < 1 || id > records.Count)
            {
                return null;
            }
            // A clone is returned so that changes by the caller reach neither the stored record
            // nor the file.
            return (byte[])records[id - 1].Clone();
        }

        public int getNextRecordID()
        {
            return records.Count + 1;
        }

        public int getNumRecords()
        {
            return records.Count;
        }

        private static byte[] copy(byte[] data, int offset, int numBytes)
        {
            byte[] rec = new byte[numBytes];
            // Array.Copy throws when offset plus numBytes runs past data, and a negative numBytes
            // already fails at the array creation above; either way this happens before the list
            // or file is touched.
            Array.Copy(data, offset, rec, 0, numBytes);
            return rec;
        }
    }
}
