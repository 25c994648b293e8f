// Stand-in for the WellView I/O COM objects (wvIOObj300 of pceIO21wv300, wvIOObj310 of
// pceIO21wv310; host code of a WellView install). It keeps the wells loaded into it and the
// attachment records written through it in memory, on the connection it was given.
using System;
using System.Collections.Generic;
using System.IO;

namespace pceIO21wv310
{
    /// <summary>One attachment record written through the I/O object.</summary>
    public class RecordAttach
    {
        public string ItemGUID;
        public string WellID;
        public string Description;
        public string FileName;
        public DateTime Date;
        public object[] TypeValues;
        public byte[] File;
    }

    public class wvIOObj310
    {
        private readonly List<string> wells = new List<string>();
        private readonly List<RecordAttach> records = new List<RecordAttach>();
        private ADODB.Connection connection;

        public int WellCount
        {
            get { return wells.Count; }
        }

        public void Init(ADODB.Connection connection)
        {
            this.connection = connection;
        }

        /// <summary>Loads a well; a well already loaded stays once.</summary>
        public void Add(ref string wellID)
        {
            if (connection == null || !connection.IsOpen)
            {
                throw new InvalidOperationException("The I/O object has no open connection.");
            }
            if (!wells.Contains(wellID))
            {
                wells.Add(wellID);
            }
        }

        /// <summary>Unloads the named well, or the last one loaded when the name is null.</summary>
        public void Remove(ref string wellName)
        {
            if (wellName == null)
            {
                if (wells.Count > 0)
                {
                    wells.RemoveAt(wells.Count - 1);
                }
            }
            else
            {
                wells.Remove(wellName);
            }
        }

        /// <summary>Writes the file as an attachment record of a loaded well; returns its GUID.</summary>
        public string AddAttachment(ref string wellID, ref string filePath, ref string description, ref string fileName, ref DateTime date, ref object[] typeValues)
        {
            if (!wells.Contains(wellID))
            {
                throw new ArgumentException("The well is not loaded.", "wellID");
            }
            RecordAttach record = new RecordAttach
            {
                ItemGUID = Guid.NewGuid().ToString("B").ToUpperInvariant(),
                WellID = wellID,
                Description = description,
                FileName = fileName,
                Date = date,
                TypeValues = typeValues,
                File = System.IO.File.ReadAllBytes(filePath)
            };
            records.Add(record);
            return record.ItemGUID;
        }
    }
}

namespace pceIO21wv300
{
    /// <summary>The WellView 3.0 I/O object: the same members as the 3.1 one.</summary>
    public class wvIOObj300 : pceIO21wv310.wvIOObj310
    {
    }
}
