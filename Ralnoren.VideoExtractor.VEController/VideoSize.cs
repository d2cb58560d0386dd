namespace Ralnoren.VideoExtractor.VEController
{
    /// <summary>
    /// Ropresents the VideoSize class.
    /// </summary>
    public class VideoSize
    {
        #region public methods

        /// <summary>
        /// Gets and sets the Width.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets and sets the Height.
        /// </summary>
        public int Height { get; set; }

        #endregion
        
    }
}
