/*
 * Pairs a URL string with its numeric id for serialization and logging.
 */
using System.Data.SqlTypes;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Ralnoren.Common.DataStructures
{
    [DataContract]
    public class URLObject
    {
        [DataMember]
        public string URL { get; set; }

        [DataMember]
        public int URLId { get; set; }

        public URLObject(int urlId, string url)
        {
            URL = url;
            URLId = urlId;
        }

        [OperationContract]
        public override string ToString()
        {
            return "{URLId=" + URLId + ",URL=" + URL + "}";
        }
    }
}
