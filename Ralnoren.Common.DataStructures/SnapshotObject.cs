/*
 * A serializable snapshot that pairs image bytes with a capture time and a format. Its
 * parameterless constructor lets callers create an empty instance and set the properties
 * afterward, which the other message classes don't offer.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using System;
using System.Data.SqlTypes;

namespace Ralnoren.Common.DataStructures
{
    [DataContract]
    public class SnapshotObject
    {
        [DataMember]
        public byte[] Snapshot { get; set; }

        [DataMember]
        public DateTime Time { get; set; }

        [DataMember]
        public SnapshotFormat Format { get; set; }

        public SnapshotObject() { }

        public SnapshotObject(byte[] snapshot, DateTime time, SnapshotFormat format)
        {
            Snapshot = snapshot;
            Time = time;
            Format = format;
        }

        [OperationContract]
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append(string.Format("Snapshot with time: {0}, format: {1} ", Time.ToString(), Format));
            return sb.ToString();
        }
    }
}
