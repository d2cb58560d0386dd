/*
 * Summarizes one execution: its id, start and end times, link totals split by outcome, and an
 * event name and tags. Private setters mean values can only be set through the constructor, where
 * every count defaults to 0 and both strings default to null. Nothing checks that the suspected,
 * non-suspected and no-video totals add up to TotalLinks.
 */
using System;
namespace Ralnoren.Common.DataStructures
{
    public class ExecutionInfo
    {
        public int ExecutionId { get; private set; }
        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }
        public int TotalLinks { get; private set; }
        public int TotalTerminatedIDs { get; private set; }
        public int TotalSuspectedLinks { get; private set; }
        public int TotalNonSuspectedLinks { get; private set; }
        public int TotalNoVideoLinks { get; private set; }
        public string EventName { get; private set; }
        public string EventTags { get; private set; }
        public ExecutionInfo(int executionId, DateTime startTime, DateTime endTime, int totalLinks = 0, int totalTerminatedIDs = 0, int totalSuspectedLinks = 0, int totalNonSuspectedLinks = 0, int totalNoVideoLinks = 0, string eventName = null, string eventTags = null)
        {
            ExecutionId = executionId;
            StartTime = startTime;
            EndTime = endTime;
            EventName = eventName;
            EventTags = eventTags;
            TotalLinks = totalLinks;
            TotalTerminatedIDs = totalTerminatedIDs;
            TotalSuspectedLinks = totalSuspectedLinks;
            TotalNonSuspectedLinks = totalNonSuspectedLinks;
            TotalNoVideoLinks = totalNoVideoLinks;
        }
    }
}
