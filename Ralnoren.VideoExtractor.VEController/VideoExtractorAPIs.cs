using Ralnoren.Common.DataStructures;
using System.Collections.Generic;

namespace Ralnoren.VideoExtractor.VEController
{
    /// <summary>
    /// This class contains all Video extractor apis that deliver between VEController and VideoExtractor.js.
    /// </summary>
    public class VideoExtractorAPIs
    {
        #region GenericAPI

        /// <summary>
        /// Represents a generic api.
        /// </summary>
        public class GenericAPI
        {
            /// <summary>
            /// Gets APIName.
            /// </summary>
            public string APIName
            {
                // The value is computed on every read and has no setter, so it cannot be
                // overridden per instance and always matches the concrete class.
                get
                {
                    // The name comes from the runtime type, so each derived message reports its
                    // own class name, for example "LoadURLs" rather than "GenericAPI". Nested
                    // types give only their simple name, without the enclosing VideoExtractorAPIs.
                    // Renaming any of these classes therefore changes the APIName it carries.
                    return this.GetType().Name;
                }
            }
        }

        #endregion

        #region SetPreferences API

        /// <summary>
        /// Represents the video extractor's request.
        /// </summary>
        public class SetPreferencesRequest : GenericAPI
        {
            /// <summary>
            /// Gets or sets SnapshotsSettigns
            /// </summary>
            public SnapshotsSettings SnapshotsSettings { get; set; }
        }

        /// <summary>
        /// Represents the video extractor's response.
        /// </summary>
        public class SetPreferencesResponse : GenericAPI
        {
            /// <summary>
            /// Gets or sets SnapshotsSettigns
            /// </summary>
            public SnapshotsSettings SnapshotsSettings { get; set; }
        }
        #endregion

        #region LoadURLs API

        /// <summary>
        /// Represents the video extractor's request.
        /// </summary>
        public class LoadURLs : GenericAPI
        {
            /// <summary>
            /// Gets or sets list URLObject
            /// </summary>
            public List<URLObject> URLs { get; set; }
            
            /// <summary>
            /// Initializes a new instance of VideoExtractorAPIs.LoadURLs class.
            /// </summary>
            /// <param name="urls"></param>
            public LoadURLs(List<URLObject> urls)
            {
                // The list reference is kept as passed, not copied. Changes the caller makes to it
                // later show up in this message, and null is stored without a check.
                URLs = urls;
            }
        }

        #endregion

        #region URLReady API

        /// <summary>
        /// Represents the video extractor's response.
        /// </summary>
        public class URLReady : GenericAPI
        {
            /// <summary>
            /// Gets or sets VideoObject.
            /// </summary>
            public VideoObject VideoURL { get; set; }
        }

        #endregion

        #region NoVideoObject API

        /// <summary>
        /// Represents the video extractor's response.
        /// </summary>
        public class NoVideoObject : GenericAPI
        {
            /// <summary>
            /// Gets or sets url id.
            /// </summary>
            public int URLId { get; set; }
        }

        #endregion

        #region UnloadURLsRequest API

        /// <summary>
        /// Represents the video extractor's request.
        /// </summary>
        public class UnloadURLsRequest : GenericAPI
        {
            /// <summary>
            /// Gets or sets URLIds
            /// </summary>
            public List<int> URLIds { get; set; }

            /// <summary>
            /// Initializes a new instance of VideoExtractorAPIs.UnloadURLsRequest class.
            /// </summary>
            /// <param name="urlIds"></param>
            public UnloadURLsRequest(List<int> urlIds)
            {
                // The caller's list is stored by reference with no check. A null or empty list is
                // kept as given, and duplicate ids are not removed.
                URLIds = urlIds;
            }
        }

        /// <summary>
        /// Represents the video extractor's response.
        /// </summary>
        public class UnloadURLsResponse : GenericAPI
        {
            /// <summary>
            /// Gets or sets List<URLStatus>
            /// </summary>
            public List<URLStatus> URLs { get; set; }
        }

        #endregion

        #region StartSnapshots API

        /// <summary>
        /// Represents the video extractor's request.
        /// </summary>
        public class StartSnapshotsRequest : GenericAPI
        {
            /// <summary>
            /// Gets or sets URLIds
            /// </summary>
            public List<int> URLIds { get; set; }

            /// <summary>
            /// Initializes a new instance of VideoExtractorAPIs.StartSnapshotsRequest class.
            /// </summary>
            /// <param name="urlIds"></param>
            public StartSnapshotsRequest(List<int> urlIds)
            {
                // As with UnloadURLsRequest, the id list is shared with the caller rather than
                // copied. Null, empty and duplicate entries pass through unchanged.
                URLIds = urlIds;
            }
        }

        /// <summary>
        /// Represents the video extractor's response.
        /// </summary>
        public class StartSnapshotsResponse : GenericAPI
        {
            /// <summary>
            /// Gets or sets List<URLStatus>
            /// </summary>
            public List<URLStatus> URLs { get; set; }
        }
        #endregion

        #region StopSnapshotsRequest API

        /// <summary>
        /// Represents the video extractor's request.
        /// </summary>
        public class StopSnapshotsRequest : GenericAPI
        {
            /// <summary>
            /// Gets or sets URLIds
            /// </summary>
            public List<int> URLIds { get; set; }

            /// <summary>
            /// Initializes a new instance of VideoExtractorAPIs.StopSnapshotsRequest class.
            /// </summary>
            /// <param name="urlIds"></param>
            public StopSnapshotsRequest(List<int> urlIds)
            {
                // The same reference-sharing rule applies here. Editing the list after
                // construction alters the ids this request carries.
                URLIds = urlIds;
            }
        }

        /// <summary>
        /// Represents the video extractor's response.
        /// </summary>
        public class StopSnapshotsResponse : GenericAPI
        {
            /// <summary>
            /// Gets or sets List<URLStatus>
            /// </summary>
            public List<URLStatus> URLs { get; set; }
        }
        #endregion

        #region SnapshotReadyRequest API

        /// <summary>
        /// Represents the video extractor's request.
        /// </summary>
        public class SnapshotReadyRequest : GenericAPI
        {
            /// <summary>
            /// Gets or sets URLId.
            /// </summary>
            public int URLId { get; set; }

            /// <summary>
            /// Gets or sets SnapshotBinaryData.
            /// </summary>
            public string SnapshotBinaryData { get; set; }
        }

        /// <summary>
        /// Represents the video extractor's response.
        /// </summary>
        public class SnapshotReadyResponse : GenericAPI
        {
            /// <summary>
            /// Gets or sets URLId.
            /// </summary>
            public int URLId { get; set; }

            /// <summary>
            /// Initializes a new instance of VideoExtractorAPIs.SnapshotReadyResponse class.
            /// </summary>
            /// <param name="urlId"></param>
            public SnapshotReadyResponse(int urlId)
            {
                // The id is stored without validation, so zero or negative values are accepted as
                // they are.
                URLId = urlId;
            }
        }
        #endregion

    }
}
