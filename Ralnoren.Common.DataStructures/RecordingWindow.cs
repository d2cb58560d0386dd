/*
 * Describes timed recording windows and groups them under a termination event id. TargetedStep is
 * kept as free text, not as the Step enum, so any string is accepted.
 */
using System;
using System.Collections.Generic;

namespace Ralnoren.Common.DataStructures
{
    public class RecordingWindow 
    {
        public RecordingWindow(int id, DateTime time, string targetedStep)
        {
            Id = id;
            Time = time;
            TargetedStep = targetedStep;
        }

        public int Id { get; set; }
        public DateTime Time { get; set; }
        public string TargetedStep { get; set; }
    }

    public class RecordingWindowsList
    {
        /// <summary>
        /// The list is stored by reference, not copied, so later changes the caller makes to it
        /// show up here.
        /// </summary>
        public RecordingWindowsList(int terminationEventId, List<RecordingWindow> recordingWindows)
        {
            TerminationEventId = terminationEventId;
            RecordingWindows = recordingWindows;
        }

        public int TerminationEventId { get; set; }
        public List<RecordingWindow> RecordingWindows { get; set; }
    }
}
