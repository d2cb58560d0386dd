/*
 * Describes an execution's timing. WindowSettings ties a window start time to a step.
 * ExecutionSettings groups those windows with the time URL monitoring starts and the verification
 * mode. The windows list is stored by reference as given. Both classes can be rendered to text for
 * logs.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ralnoren.Common.DataStructures
{
    public class WindowSettings
    {
        public DateTime WindowStartTime { get; set; }
        public Step Step { get; set; }
        public WindowSettings(DateTime windowStartTime, Step step)
        {
            WindowStartTime = windowStartTime;
            Step = step;
        }
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("WindowStartTime: ");
            sb.Append(WindowStartTime);
            sb.Append(", Step: ");
            sb.Append(Step);
            return sb.ToString();
        }
    }
    public class ExecutionSettings
    {
        public List<WindowSettings> WindowsSettings { get; set; }
        public DateTime URLsMonitoringStartTime { get; set; }
        public VerificationType VerificationType { get; set; }
        /// <summary>
        /// The parameter URLsMonitoringStartTime has the same name as the property, so this. is
        /// needed to assign the property.
        /// </summary>
        public ExecutionSettings(List<WindowSettings> windowsSettings,DateTime URLsMonitoringStartTime, VerificationType verificationType)
        {
            WindowsSettings = windowsSettings;
            this.URLsMonitoringStartTime = URLsMonitoringStartTime;
            VerificationType = verificationType;
        }
        /// <summary>
        /// WindowsSettings must be non-null here, or the foreach throws NullReferenceException.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("WindowsSettings: ");
            // Windows are numbered from 1, and each entry ends with a newline. With two windows
            // the text reads "WindowsSettings: Window1: ...\nWindow2: ...\n,
            // URLsMonitoringStartTime: ...", so the comma that follows begins a new line.
            var iWindows = 1;
            foreach (var x in WindowsSettings)
            {
                sb.Append("Window" + iWindows + ": " + x + "\n");
                iWindows++;
            }
            sb.Append(", URLsMonitoringStartTime: ");
            sb.Append(URLsMonitoringStartTime);
            sb.Append(", VerificationType: ");
            sb.Append(VerificationType);
            return sb.ToString();
        }
    }
}
