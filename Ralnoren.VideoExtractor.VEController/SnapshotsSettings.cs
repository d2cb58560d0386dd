namespace Ralnoren.VideoExtractor.VEController
{
    /// <summary>
    /// Represents the SnapshotsSettings class.
    /// </summary>
    public class SnapshotsSettings
    {
        #region public methods

        /// <summary>
        /// Gets and sets the Format.
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// Gets and sets FrameRate.
        /// </summary>
        public int FrameRate { get; set; }

        /// <summary>
        /// Gets and sets MaxWidth.
        /// </summary>
        public int MaxWidth { get; set; }

        /// <summary>
        /// Gets and sets MaxHeight.
        /// </summary>
        public int MaxHeight { get; set; }

        #endregion
    }
}
