/*
 * Records a step and the URL ids that are expected to have results for it, and renders both as
 * text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ralnoren.Common.DataStructures
{
    public class GettingResultStatus
    {
        public Step Step { get; private set; }
        public List<int> ExpectedURLIdsWithResults { get; private set; }
        /// <summary>
        /// The ids are copied into a new list, so later changes to the caller's list do not show up
        /// here. A null list makes AddRange throw.
        /// </summary>
        public GettingResultStatus(Step step, List<int> expectedURLIdsWithResults)
        {
            Step = step;
            ExpectedURLIdsWithResults = new List<int>();
            ExpectedURLIdsWithResults.AddRange(expectedURLIdsWithResults);
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Step: ");
            sb.Append(Step);
            sb.Append(", ExpectedURLIdsWithResults: ");
            // Every id is followed by ", ". For example, Verify with ids 3 and 7 gives "Step:
            // Verify, ExpectedURLIdsWithResults: 3, 7, ", and an empty list ends right after the
            // colon.
            foreach (int URLId in ExpectedURLIdsWithResults)
            {
                sb.Append(URLId + ", ");
            }
            return sb.ToString();
        }
    }
}
