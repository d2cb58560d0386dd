/*
 * A serializable report of one step's outcome for a URL, with an optional card id, an error
 * status, a recognition time and an optional snapshot. Its parameterless constructor leaves every
 * property at its default so it can be filled in afterward.
 */
using System;
using System.Data.SqlTypes;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;

namespace Ralnoren.Common.DataStructures
{
    [DataContract]
    public class StepUpdatedEventArgs
    {
        [DataMember]
        public Step Step { get; set; }

        [DataMember]
        public StepState StepState { get; set; }

        [DataMember]
        public int URLId { get; set; }

        [DataMember]
        public byte[] Snapshot { get; set; }

        [DataMember]
        public SnapshotFormat SnapshotFormat { get; set; }

        /// <summary>
        /// Nullable, so a step can report that it found no card, which is different from a card
        /// with id 0.
        /// </summary>
        [DataMember]
        public int? CardId { get; set; }
        
        [DataMember]
        public ErrorURLStatus ErrorURLStatus { get; set; }

        [DataMember]
        public DateTime TimeOfRecognition { get; set; }

        public StepUpdatedEventArgs() { }

        /// <summary>
        /// Snapshot and SnapshotFormat are not parameters. After this constructor they stay null
        /// and Unknown (0) until they are set directly. When timeOfRecognition is omitted it is
        /// DateTime.MinValue.
        /// </summary>
        public StepUpdatedEventArgs(Step step, StepState stepState, int urlId, int? cardId,ErrorURLStatus errorURLStatus, DateTime timeOfRecognition = default(DateTime))
        {
            Step = step;
            StepState = stepState;
            URLId = urlId;
            CardId = cardId;
            ErrorURLStatus = errorURLStatus;
            TimeOfRecognition = timeOfRecognition;
        }

        [OperationContract]
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Step: ");
            sb.Append(Step);
            sb.Append(", StepState: ");
            sb.Append(StepState);
            sb.Append(", ErrorURLStatus: ");
            sb.Append(ErrorURLStatus);
            sb.Append(", URLId: ");
            sb.Append(URLId);
            sb.Append(", CardId: ");
            // A null int? turns into an empty string through ToString, so the check is needed to
            // print the word "null" instead.
            sb.Append(CardId.HasValue ? CardId.ToString() : "null");
            sb.Append(", TimeOfRecognition: ");
            sb.Append(TimeOfRecognition);
            sb.Append(", SnapshotFormat: ");
            sb.Append(SnapshotFormat);
            return sb.ToString();
        }
    }
}
