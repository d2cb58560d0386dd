namespace Ralnoren.VideoExtractor.VEController
{
    /// <summary>
    /// Represents VideoObject class
    /// </summary>
    public class VideoObject
    {
        #region public method

        /// <summary>
        /// Gets or sets a VideoExtractorTargetApp.PayloadObject.URLId.
        /// </summary>
        public int URLId { get; set; }
        
        /// <summary>
        /// Gets or sets a VideoExtractorTargetApp.PayloadObject.VideoSize.
        /// </summary>
        public VideoSize VideoSize { get; set; }

        /// <summary>
        /// Gets or sets a VideoExtractorTargetApp.PayloadObject.VideoPosition.
        /// </summary>
        public VideoPosition VideoPosition { get; set; }

        #endregion

    }
}
