/*
 * Groups the video URLs found for one media URL id into a single serializable message. The list is
 * stored by reference as given.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Runtime.Serialization;
using System.ServiceModel;

using Ralnoren.Common.DataStructures;

namespace Ralnoren.Common.DataStructures
{
    [DataContract]
    public class VideoURLContainer
    {
        [DataMember]
        public int MediaUrlId { get; set; }

        [DataMember]
        public List<URLObject> VideoUrls { get; set; }

        public VideoURLContainer(int mediaUrlId, List<URLObject> videoUrls)
        {
            MediaUrlId = mediaUrlId;
            VideoUrls = videoUrls;
        }

        [OperationContract]
        public override string ToString()
        {
            return "{urlId: " + MediaUrlId + " (MediaUrlId), VideoUrls are: " + (VideoUrls == null ? "null" : string.Join(",", VideoUrls)) + "}";
        }
    }
}
