using System;
using System.Collections.Generic;

namespace ZENLELIX.Tools
{
    /// <summary>
    /// One data record: its values in column order, its timestamp and its record number.
    /// </summary>
    public class Record
    {
        public Record()
        {
            Values = new List<object>();
        }

        public Record(int capacity)
        {
            Values = new List<object>(capacity);
        }

        public List<object> Values { get; private set; }

        public DateTime TimeStamp { get; set; }

        public uint RecNum { get; set; }

        public void AddValue(object value)
        {
            Values.Add(value);
        }
    }
}
