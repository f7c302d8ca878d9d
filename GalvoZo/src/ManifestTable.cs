/*
 * Keeps manifest records in insertion order. RecordNew appends an empty record and returns it for
 * the caller to fill. RecordGet returns null at or past the end, and Clear swaps in a new list.
 */
using System.Collections.Generic;

namespace GalvoZo
{
    public class ManifestTable
    {
        private List<ManifestRecord> table;

        public ManifestTable()
        {
            this.table = new List<ManifestRecord>();
        }

        // manifest Record
        public int RecordCount
        {
            get { return this.table.Count; }
        }

        public void Clear()
        {
            this.table = new List<ManifestRecord>();
        }

        public ManifestRecord RecordNew()
        {
            ManifestRecord record = new ManifestRecord();
            this.table.Add(record);
            return record;
        }

        public ManifestRecord RecordGet(int indx)
        {
            if (indx >= RecordCount)
                return null;
            return this.table[indx];
        }
    }
}
