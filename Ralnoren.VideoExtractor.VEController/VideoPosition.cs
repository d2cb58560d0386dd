namespace Ralnoren.VideoExtractor.VEController
{
    /// <summary>
    /// Represents the video element position.
    /// </summary>
    public class VideoPosition
    {
        #region public methods

        /// <summary>
        /// Gets and sets the top position.
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// Gets and sets the left position.
        /// </summary>
        public int Left { get; set; }

        #endregion

    }
}
