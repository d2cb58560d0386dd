/*
 * Carries a captured display image as raw bytes, together with the id of the URL it belongs to, in
 * a serializable contract.
 */
using System.Data.SqlTypes;
using System.Runtime.Serialization;

namespace Ralnoren.Common.DataStructures
{
    [DataContract]
    public class DisplaySnapshotArgs
    {
        [DataMember]
        public int URLId { get; set; }

        [DataMember]
        public byte[] Snapshot { get; set; }

        public DisplaySnapshotArgs(int urlId, byte[] snapshot)
        {
            URLId = urlId;
            Snapshot = snapshot;
        }
    }
}
