/*
 * Delegate signatures for reporting step progress, step completion, errors, display status changes
 * and display snapshots. Each takes a single argument and returns nothing.
 */
using System.ServiceModel;

namespace Ralnoren.Common.DataStructures
{
    public delegate void StepUpdatedEventHandler(StepUpdatedEventArgs args);

    public delegate void StepCompletedEventHandler(Step step);

    public delegate void ErrorOcurredEventHandler(ErrorOcurredEventArgs args);

    public delegate void SetDisplayUpdateEventHandler(SetDisplayUpdateArgs args);

    public delegate void DisplaySnapshotEventHandler(DisplaySnapshotArgs args);
}
