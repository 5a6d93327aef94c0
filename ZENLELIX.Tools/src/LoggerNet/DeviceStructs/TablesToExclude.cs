/*
 * Keeps a list of table names and serializes it as a UInt31 count followed by that many Unicode
 * strings.
 */
using ZENLELIX.Tools.Messaging;
using System.Collections.Generic;

namespace ZENLELIX.Tools.LoggerNet.DeviceStructs
{
    public class TablesToExclude : IZenlelixMessageStruct<TablesToExclude>
    {
        /// <summary>
        /// The list is initialized before either constructor body runs, so ReadFromMessage always
        /// has a list to add to. An empty list is written as a count of zero.
        /// </summary>
        public List<string> tables = new List<string>();

        public TablesToExclude()
        {
        }

        public TablesToExclude(ZenlelixStream msg)
        {
            ReadFromMessage(msg);
        }

        /// <summary>
        /// Writes the count, then the tables as Unicode strings, as ReadFromMessage reads them.
        /// </summary>
        public void AppendToZenlelixStream(ZenlelixStream msg)
        {
            msg.AppendUInt31((uint)tables.Count);
            foreach (var s in tables)
            {
                msg.AppendUnicodeString(s);
            }
        }

        /// <summary>
        /// Adds to the current list without clearing it, so reading twice into one instance keeps
        /// both sets of names.
        /// </summary>
        public TablesToExclude ReadFromMessage(ZenlelixStream msg)
        {
            var count = msg.ReadUInt31();
            for (var i = 0; i < count; i++)
            {
                tables.Add(msg.ReadUnicodeString());
            }
            return this;
        }
    }
}
