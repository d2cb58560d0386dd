/*
 * A serializable message that reports a URL's display status, such as a load, an unload, snapshot
 * start or stop, or an error. Only the two DataMember properties are serialized.
 * DataContractSerializer does not run the constructor when it rebuilds an instance.
 */
using System.Data.SqlTypes;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;

namespace Ralnoren.Common.DataStructures
{
    [DataContract]
    public class SetDisplayUpdateArgs
    {
        [DataMember]
        public int UrlId { get; set; }

        [DataMember]
        public DisplayUrlStatus Status { get; set; }

        public SetDisplayUpdateArgs(int urlId, DisplayUrlStatus status)
        {
            Status = status;
            UrlId = urlId;
        }

        [OperationContract]
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("UrlId: ");
            sb.Append(UrlId);
            sb.Append(", Status: ");
            sb.Append(Status);
            return sb.ToString();
        }
    }
}
