/*
 * Shared enumerations that describe processing steps, their outcomes, verification and termination
 * modes, error and display statuses, snapshot formats, colors and detection results. Every member
 * has an explicit number, so casts to and from int stay fixed even if members are reordered.
 */
using System.ServiceModel;

namespace Ralnoren.Common.DataStructures
{
    /// <summary>
    /// Identify, Verify and Terminate are the three steps that Evidence, EvidencesPerUrl and
    /// LinkInfo track. Reset and Preparation are marked Obsolete but keep their numbers, so the
    /// integer values 4 and 5 still convert to named members.
    /// </summary>
    public enum Step
    {
        Identify = 0,
        Verify = 1,
        Terminate = 2,
        None = 3,
        [System.Obsolete]
        Reset = 4,
        [System.Obsolete]
        Preparation = 5
    }

    /// <summary>
    /// Only Succeeded and Failed are left without the Obsolete mark.
    /// </summary>
    public enum StepState
    {
        Succeeded = 0,
        Failed = 1,
        [System.Obsolete]
        Ready = 2,
        [System.Obsolete]
        InProgress = 3,
        [System.Obsolete]
        Added = 4,
        [System.Obsolete]
        ReadyForNextStep = 5,
        [System.Obsolete]
        Terminated = 6
    }

    /// <summary>
    /// TheBoth is a separate value, not a flag combination of ByUser and ByOSD, since the numbers
    /// run 0 to 3 without [Flags].
    /// </summary>
    public enum VerificationType
    {
        ByUser = 0,
        ByOSD = 1,
        TheBoth = 2,
        None = 3
    }

    public enum TerminationTypes
    {
        CancelService = 0,
        Blackout = 1
    }

    public enum AllowStepAfterOptions
    {
        AllSteps = 0,
        Never = 1,
        MVerification = 2,
        AVerification = 3,
        BothVerification = 4,
        EitherVerification = 5
    }

    public enum SuspectedDetection
    {
        CompleteMatch = 0,
        PartOfUrlIsMatch = 1,
        NoMatch = 2
    }

    public enum ErrorURLStatus
    {
        NoError= 0,
        NoVideo= 1,
        NoCardId =2,
        NoOSD = 3,
        NoTermination = 4,
        NoVideoObject = 5,
        NotHandled = 6
    }

    public enum DisplayUrlStatus
    {
        UrlDidLoad = 0,
        UrlDidUnLoad = 1,
        SnapshotsWillStart = 2,
        SnapshotsWillStop = 3,
        NoVideoObject = 4,
        UnknownError = 5
    }

    public enum SnapshotFormat
    {
        Unknown=0,
        PNG=1,
        JPEG=2
    }

    /// <summary>
    /// The underlying type is byte, so any value from 0 to 255 can be cast in. FpColorExtension
    /// accepts only the five named ones.
    /// </summary>
    public enum FpColor : byte
    {
        Transparent = 0,
        White = 1,
        Red = 2,
        Blue = 3,
        Yellow = 4
    }

    public enum ErrorLevel
    {
        Warning = 0,
        Error = 1,
        Fatal = 2
    }

    /// <summary>
    /// LinkInfo uses this for its video, OSD and termination results.
    /// </summary>
    public enum DetectedStatus
    {
        NotRelevant = 0,
        No = 1,
        Yes = 2,
        Corrected = 3,
        NotHandledYet = 4
    }
}
