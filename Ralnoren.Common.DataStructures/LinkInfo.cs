/*
 * Read-only records that describe a link inside an execution, at two levels of detail, plus a
 * search link that wraps the shorter form. LinkInfo holds the full result set: the detected card
 * id and the video, OSD and termination statuses, each with its own time. ShortLinkInfo keeps only
 * the execution, link id, URL and card id. SearchLinkInfo combines a search link's own id and URL
 * with a ShortLinkInfo. All properties have private setters and are filled only by the
 * constructors. Each ToString builds a single labeled line that is meant for logs.
 */
using System;
using System.Text;

namespace Ralnoren.Common.DataStructures
{
    /// <summary>
    /// DetectedStatus values describe the video, OSD and termination results. DetectedID instead
    /// stores the numeric card id that was found.
    /// </summary>
    public class LinkInfo
    {
        /// <summary>
        /// Identifies the execution of the full summary report
        /// </summary>
        public int ExecutionId { get; private set; }
        /// <summary>
        /// Identifies the link in this execution
        /// </summary>
        public int LinkId { get; private set; }
        public string LinkURL { get; private set; }
        public string FolderPath { get; private set; }
        public DetectedStatus DetectedVideo { get; private set; }
        /// <summary>
        /// Result for the "LinkId" at step of "Identify"
        /// </summary>
        public int DetectedID { get; private set; }
        public DateTime DetectedIDTime { get; private set; }
        /// <summary>
        /// Result for the "LinkId" at step of "Verify"
        /// </summary>
        public DetectedStatus DetectedOSD { get; private set; }
        public DateTime DetectedOSDTime { get; private set; }
        /// <summary>
        /// Result for the "LinkId" at step of "Terminate"
        /// </summary>
        public DetectedStatus Termination { get; private set; }
        public DateTime TerminationTime { get; private set; }

        /// <summary>
        /// Parameters are taken in property order, except that linkId is assigned before
        /// executionId. The order has no effect, because each assignment is independent.
        /// </summary>
        public LinkInfo(int executionId, int linkId, string linkURL, string folderPath, DetectedStatus detectedVideo, int detectedID, DateTime detectedIDTime, DetectedStatus detectedOSD, DateTime detectedOSDTime, DetectedStatus termination, DateTime terminationTime)
        {
            LinkId = linkId;
            ExecutionId = executionId;
            LinkURL = linkURL;
            FolderPath = folderPath;
            DetectedVideo = detectedVideo;
            DetectedID = detectedID;
            DetectedIDTime = detectedIDTime;
            DetectedOSD = detectedOSD;
            DetectedOSDTime = detectedOSDTime;
            Termination = termination;
            TerminationTime = terminationTime;
        }
        /// <summary>
        /// The text labels LinkId as "URLId" and puts it first, ahead of ExecutionId. The
        /// StringBuilder only wraps the one formatted string. The enums print by name, and the
        /// three times use the current culture's default DateTime format. Null LinkURL or
        /// FolderPath values appear as empty text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format(
                "Full Media Link info for URLId:{0} => ExecutionId: {1}, LinkURL: {2}, FolderPath: {3}, DetectedVideo: {4}, DetectedID: {5}, DetectedIDTime: {6}, DetectedOSD: {7}, DetectedOSDTime: {8}, Termination: {9}, TerminationTime: {10}",
                LinkId.ToString(),
                ExecutionId.ToString(),
                LinkURL,
                FolderPath,
                DetectedVideo,
                DetectedID,
                DetectedIDTime,
                DetectedOSD,
                DetectedOSDTime.ToString(),
                Termination.ToString(),
                TerminationTime.ToString()));

            return sb.ToString();
		}
    }
    /// <summary>
    /// A reduced view of a link. CardId is a plain int, so there is no separate "no card" state
    /// here, unlike the nullable CardId in StepUpdatedEventArgs.
    /// </summary>
    public class ShortLinkInfo
    {
        public int ExecutionId { get; private set; }
        public int LinkId { get; private set; }
        public string LinkURL { get; private set; }
        public int CardId { get; private set; }
        public ShortLinkInfo(int executionId, int linkId, string linkURL, int cardId)
        {
            ExecutionId = executionId;
            LinkId = linkId;
            LinkURL = linkURL;
            CardId = cardId;
        }
        /// <summary>
        /// For example, link 4 in execution 2 with card 11 gives "Short Media Link info for URLId:4
        /// =&gt; ExecutionId: 2, LinkURL: ..., CardId: 11".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format(
                "Short Media Link info for URLId:{0} => ExecutionId: {1}, LinkURL: {2}, CardId: {3}",
                LinkId.ToString(),
                ExecutionId.ToString(),
                LinkURL,
                CardId));

            return sb.ToString();
        }
    }

    public class SearchLinkInfo
    {
        public int SearchLinkId { get; private set; }
        public string SearchLinkURL { get; private set; }
        /// <summary>
        /// The constructor stores this reference as given, without copying it.
        /// </summary>
        public ShortLinkInfo MeadiaLinkInfo { get; private set; }
        public SearchLinkInfo(int searchLinkId, string searchLinkURL, ShortLinkInfo meadiaLinkInfo)
        {
            SearchLinkId = searchLinkId;
            SearchLinkURL = searchLinkURL;
            MeadiaLinkInfo = meadiaLinkInfo;
        }
        /// <summary>
        /// The wrapped ShortLinkInfo text is appended after ". ". That call needs MeadiaLinkInfo to
        /// be non-null, or it throws NullReferenceException.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format(
                        "Search Link info for SearchURLId:{0} => SearchLinkURL: {1}. {2}",
                        SearchLinkId.ToString(),
                        SearchLinkURL, MeadiaLinkInfo.ToString()));            
                        return sb.ToString();
        }
    }
}
