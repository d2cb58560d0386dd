/*
 * Holds captured evidence and the parameters used to look it up. Evidence pairs one image's bytes
 * with its execution, URL, step, capture time and format. EvidenceQuery fixes the execution and
 * leaves each other filter null unless one is given. EvidencesPerUrl holds counts of evidence for
 * each of the three main steps.
 */
using System;

namespace Ralnoren.Common.DataStructures
{
    public class Evidence
    {

        public int ExecutionId { get; set; }
        public int URLId { get; set; }
        public Step Step { get; set; }
        public byte[] ImageData { get; set; }
        public DateTime SnapshotTime { get; set; }
        public SnapshotFormat SnapshotFormat { get; set; }
        /// <summary>
        /// The parameter URLId has the same name as the property, so this.URLId is needed to assign
        /// the property and not the parameter.
        /// </summary>
        public Evidence(int executionId, int URLId, Step step, byte[] imageData, DateTime snapshotTime, SnapshotFormat snapshotFormat)
        {
            ExecutionId = executionId;
            this.URLId = URLId;
            Step = step;
            ImageData = imageData;
            SnapshotTime = snapshotTime;
            SnapshotFormat = snapshotFormat;
        }

    }

    public class EvidenceQuery
    {
        public int ExecutionId { get; set; }
        public int? URLId { get; set; }
        public Step? Step { get; set; }
        public int? SnapshortId { get; set; }
        public int? NumberOfSnapshorts { get; set; }
        /// <summary>
        /// The count parameter is a non-nullable int with a default of 1. The constructor therefore
        /// always leaves NumberOfSnapshorts set, even though the property itself can be null.
        /// </summary>
        public EvidenceQuery(int executionId, int? URLId = null, Step? step = null, int? snapshortId = null, int numberOfSnapshorts = 1)
        {
            ExecutionId = executionId;
            this.URLId = URLId;
            Step = step;
            SnapshortId = snapshortId;
            NumberOfSnapshorts = numberOfSnapshorts;
        }
    }

    /// <summary>
    /// The statistics of evidences which captured for the URL
    /// </summary>
    public class EvidencesPerUrl
    {
        /// <summary>
        /// Each count lines up with one Step value: Identify, Verify and Terminate.
        /// </summary>
        public EvidencesPerUrl(int totalIdentifyEvidences, int totalVerifyEvidences, int totalTerminateEvidences)
        {
            TotalIdentifyEvidences = totalIdentifyEvidences;
            TotalVerifyEvidences = totalVerifyEvidences;
            TotalTerminateEvidences = totalTerminateEvidences;
        }
        public int TotalIdentifyEvidences { get; set; }
        public int TotalVerifyEvidences { get; set; }
        public int TotalTerminateEvidences { get; set; }

    }
}
