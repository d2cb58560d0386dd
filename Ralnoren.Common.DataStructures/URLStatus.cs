/*
 * Serializable per-URL error record with a code and a message, following the same pattern as
 * ErrorOcurredEventArgs but tied to a URL id.
 */
using System.Data.SqlTypes;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Ralnoren.Common.DataStructures
{
    [DataContract]
    public class URLStatus
    {
        [DataMember]
        public int URLId { get; set; }

        [DataMember]
        public int ErrorCode { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }


        public URLStatus(int urlId, int errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            URLId = urlId;
        }

        [OperationContract]
        public override string ToString()
        {
            return "{URLId=" + URLId + ", ErrorCode=" + ErrorCode + ", ErrorMessage=" + ErrorMessage + "}";
        }
    }
}
