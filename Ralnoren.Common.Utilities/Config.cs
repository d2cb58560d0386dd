/*
 * Exposes the program's settings as typed static properties, grouped into nested static classes,
 * and backs nearly all of them with one key in the store that IniFile loads from the ini file. A
 * getter reads the raw text through GetProperty and converts it with Int32.Parse, Boolean.Parse,
 * TimeSpan.Parse, Enum.Parse or Convert.ToInt32. A setter turns the value into text with ToString
 * and passes it to SetProperty. SetProperty updates the in-memory store and rewrites the whole
 * file. Init or Init(fullPath) must run before the first read, because only building the IniFile
 * singleton loads the file; until then every GetProperty returns null. A missing or empty key also
 * yields null, so most typed getters throw instead of returning a default.
 */
using System;
using System.Linq;
using Ralnoren.Common.DataStructures;

namespace Ralnoren.Common.Utilities
{
    public static class Config
    {
        #region Public Methods

        /// <summary>
        /// Reading IniFile.Instance builds the singleton, whose constructor loads Ralnoren.ini from
        /// the working directory; Start itself does nothing, so the call exists for that side
        /// effect. Calling Init again later does not reread the file, since the singleton is built
        /// only once.
        /// </summary>
        public static void Init()
        {
            IniFile.Instance.Start();
        }

        /// <summary>
        /// The path must be set before the singleton is built for the constructor to read this file
        /// instead of the default. If Instance was already built, the new path only changes where
        /// later writes are saved, not the values already loaded.
        /// </summary>
        public static void Init(string fullPath)
        {
            IniFile.SetIniPath(fullPath);
            IniFile.Instance.Start();
        }

        /// <summary>
        /// Passes null as the default to IniReadValue, so the result is null when no ini file was
        /// found, when the key is absent, and when the key is present with an empty value. Lookups
        /// ignore letter case because keys are stored and searched in upper case.
        /// </summary>
        public static string GetProperty(string key)
        {
            return IniFile.IniReadValue(key, null);
        }

        /// <summary>
        /// A null value is dropped without touching the store, so assigning null to a string
        /// property keeps its old value. Any other value is stored as its ToString text, which the
        /// matching getter parses back: true becomes "True", a TimeSpan of 90 seconds becomes
        /// "00:01:30", and an enum becomes its member name. Each call saves the whole file again.
        /// </summary>
        public static void SetProperty(string key, object val)
        {
            if (val != null)
            {
                IniFile.IniWriteValue(key, val.ToString());
            }
        }

        #endregion

        #region Inner Classes

        /// <summary>
        /// The string getters here hand the stored text on unchanged, so an empty or missing entry
        /// reaches the caller as null rather than as an empty string.
        /// </summary>
        public static class General
        {
            public static string StreamsInput
            {
                get
                {
                    return Config.GetProperty("STREAMS_INPUT");
                }
                set
                {
                    Config.SetProperty("STREAMS_INPUT", value);
                }
            }
            public static string ChromiumPath
            {
                get
                {
                    return Config.GetProperty("CHROMIUM_PATH");
                }
                set
                {
                    Config.SetProperty("CHROMIUM_PATH", value);
                }
            }
            /// <summary>
            /// Boolean.Parse accepts "true" or "false" in any letter case. It throws
            /// ArgumentNullException when the key is missing or empty, and FormatException for
            /// other text such as "1" or "yes". The setter writes "True" or "False", which reads
            /// back cleanly.
            /// </summary>
            public static bool CycleSupport
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("CYCLE_SUPPORT"));
                }
                set
                {
                    Config.SetProperty("CYCLE_SUPPORT", value);
                }
            }

            /// <summary>
            /// Enum.Parse matches member names with case sensitivity. It also accepts a numeric
            /// string such as "2" even when no member has that value. A missing key throws
            /// ArgumentNullException.
            /// </summary>
            public static SnapshotFormat SnapshotFormat
            {
                get
                {
                    return (SnapshotFormat)Enum.Parse(typeof(SnapshotFormat), Config.GetProperty("SNAPSHOTS_FORMAT"));
                }

                set
                {
                    Config.SetProperty("SNAPSHOTS_FORMAT", value);
                }
            }
        }

        /// <summary>
        /// Integer settings are read with Int32.Parse, so text such as "1,000" or "10.5" throws
        /// FormatException instead of being rounded. A missing key throws ArgumentNullException.
        /// </summary>
        public static class Engine
        {
            public static int MaxUrlPerInstance
            {
                get
                {
                    // The getter and setter share the key MAX_URL_PER_INSTACE, so the ini entry
                    // must carry exactly that key, in any letter case, to be found.
                    return Int32.Parse(Config.GetProperty("MAX_URL_PER_INSTACE"));
                }
                set
                {
                    Config.SetProperty("MAX_URL_PER_INSTACE", value);
                }
            }

            /// <summary>
            /// A value assigned here is returned by the next get without reloading, because
            /// IniWriteValue updates the in-memory dictionary as well as the file. The same holds
            /// for every other setter in this class.
            /// </summary>
            public static int StepDuration
            {
                get
                {
                    return Int32.Parse(Config.GetProperty("STEP_DURATION"));
                }
                set
                {
                    Config.SetProperty("STEP_DURATION", value);
                }
            }

            /// <summary>
            /// Each simulation switch is a separate key, and reading one that is absent from the
            /// ini file throws. The file therefore needs every flag that the running code queries,
            /// not only the ones set to True.
            /// </summary>
            public static bool TestControllerSimulation
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("TEST_CONTROLLER_SIMULATION"));
                }
                set
                {
                    Config.SetProperty("TEST_CONTROLLER_SIMULATION", value);
                }
            }
            public static bool TestVideoExtractorSimulation
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("TEST_VIDEO_EXTRACTOR_SIMULATION"));
                }
                set
                {
                    Config.SetProperty("TEST_VIDEO_EXTRACTOR_SIMULATION", value);
                }
            }
            public static bool TestUISimulation
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("TEST_UI_SIMULATION"));
                }
                set
                {
                    Config.SetProperty("TEST_UI_SIMULATION", value);
                }
            }
            public static bool TestFMTSSimulation
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("TEST_FMTS_SIMULATION"));
                }
                set
                {
                    Config.SetProperty("TEST_FMTS_SIMULATION", value);
                }
            }
            public static bool TestRandomDelay
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("TEST_RANDOM_DELAY"));
                }
                set
                {
                    Config.SetProperty("TEST_RANDOM_DELAY", value);
                }
            }

            /// <summary>
            /// Parsed on every access with no caching, so the value follows any later SetProperty
            /// or IniFile.Restart immediately.
            /// </summary>
            public static int MinUrlsToIdentify
            {
                get
                {
                    return Int32.Parse(Config.GetProperty("MIN_URLS_TO_IDENTIFY"));
                }
                set
                {
                    Config.SetProperty("MIN_URLS_TO_IDENTIFY", value);
                }
            }
        }

        /// <summary>
        /// Durations here go through TimeSpan.Parse, so entries take forms such as "00:00:30" for
        /// thirty seconds or "1.02:00:00" for one day and two hours. A bare number such as "30" is
        /// read as thirty days, not seconds.
        /// </summary>
        public static class Fmts
        {
            public static TimeSpan TimeBetweenWindows
            {
                get
                {
                    return TimeSpan.Parse(Config.GetProperty("TIME_BETWEEN_WINDOWS"));
                }
                set
                {
                    Config.SetProperty("TIME_BETWEEN_WINDOWS", value);
                }
            }

            public static TimeSpan WindowsLength
            {
                get
                {
                    return TimeSpan.Parse(Config.GetProperty("WINDOWS_LENGTH"));
                }
                set
                {
                    Config.SetProperty("WINDOWS_LENGTH", value);
                }
            }

            public static Step[] DefaultWindowActions
            {
                get
                {
                    // A missing or empty key becomes an empty string here, so this getter returns
                    // an empty array instead of throwing.
                    var s = Config.GetProperty("DEFAULT_WINDOW_ACTIONS") ?? string.Empty;

                    // Entries are split on commas, blank pieces are skipped and each piece is
                    // trimmed, so a trailing comma or an empty slot between commas adds nothing. A
                    // name that is not a Step member makes Enum.Parse throw ArgumentException when
                    // ToArray runs the query.
                    var steps = from a in s.Split(',')
                                where !String.IsNullOrWhiteSpace(a)
                                select (Step)Enum.Parse(typeof(Step), a.Trim());

                    return steps.ToArray();
                }
                set
                {
                    // Joins the member names with ", ", the same separator the getter splits and
                    // trims, so a written list reads back unchanged. An empty array writes an
                    // empty value, which reads back as an empty array.
                    string s = String.Join(", ", value);

                    Config.SetProperty("DEFAULT_WINDOW_ACTIONS", s);
                }
            }

            public static TimeSpan TimeBeforeFirstWindow
            {
                get
                {
                    // Nothing in this class relates this value to TimeBetweenWindows,
                    // WindowsLength or the event lengths; each duration is parsed on its own from
                    // its own key.
                    return TimeSpan.Parse(Config.GetProperty("TIME_BEFORE_FIRST_WINDOW"));
                }
                set
                {
                    Config.SetProperty("TIME_BEFORE_FIRST_WINDOW", value);
                }
            }

            public static TimeSpan MinEventLength
            {
                get
                {
                    return TimeSpan.Parse(Config.GetProperty("MIN_EVENT_LENGTH"));
                }
                set
                {
                    Config.SetProperty("MIN_EVENT_LENGTH", value);
                }
            }

            public static TimeSpan MaxEventLength
            {
                get
                {
                    return TimeSpan.Parse(Config.GetProperty("MAX_EVENT_LENGTH"));
                }
                set
                {
                    Config.SetProperty("MAX_EVENT_LENGTH", value);
                }
            }
        }

        public static class Db
        {
            public static string DbConnection
            {
                get
                {
                    // The connection string survives whole even when it contains '=' or ';',
                    // because the loader splits each ini line only at its first '='.
                    return Config.GetProperty("DB_CONNECTION");
                }
                set
                {
                    Config.SetProperty("DB_CONNECTION", value);
                }
            }
        }

        public static class Ocr
        {
            public static bool UseOcr
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("USE_OCR"));
                }
                set
                {
                    Config.SetProperty("USE_OCR", value);
                }
            }

            public static int OcrBitmapsCounter
            {
                get
                {
                    // Convert.ToInt32 turns a missing or empty value into 0 instead of throwing,
                    // unlike the Int32.Parse getters elsewhere in this class.
                    return Convert.ToInt32(Config.GetProperty("OCR_BITMAPS_COUNTER"));
                }
                set
                {
                    Config.SetProperty("OCR_BITMAPS_COUNTER", value);
                }
            }

            public static int ScId1
            {
                get
                {
                    // A leading "0x" in any letter case selects base 16, and Convert.ToInt32
                    // accepts that prefix, so "0x1A" gives 26 and "26" in base 10 also gives 26.
                    // Hex values above 0x7FFFFFFF wrap to negatives, so "0xFFFFFFFF" gives -1. A
                    // missing key makes ToLower throw NullReferenceException.
                    return Convert.ToInt32(Config.GetProperty("SC_ID1"), Config.GetProperty("SC_ID1").ToLower().StartsWith("0x") ? 16 : 10);
                }
                set
                {
                    // The setter stores the decimal form, so an entry written as hex in the file
                    // turns into decimal after the first write.
                    Config.SetProperty("SC_ID1", value);
                }
            }

            public static int ScId2
            {
                get
                {
                    // Parsed the same way as ScId1: base 16 with a "0x" prefix, base 10 otherwise.
                    return Convert.ToInt32(Config.GetProperty("SC_ID2"), Config.GetProperty("SC_ID2").ToLower().StartsWith("0x") ? 16 : 10);
                }
                set
                {
                    Config.SetProperty("SC_ID2", value);
                }
            }

            public static int ScId3
            {
                get
                {
                    // Parsed the same way as ScId1: base 16 with a "0x" prefix, base 10 otherwise.
                    return Convert.ToInt32(Config.GetProperty("SC_ID3"), Config.GetProperty("SC_ID3").ToLower().StartsWith("0x") ? 16 : 10);
                }
                set
                {
                    Config.SetProperty("SC_ID3", value);
                }
            }

            public static string OcrProject
            {
                get
                {
                    return Config.GetProperty("OCR_PROJECT");
                }
                set
                {
                    Config.SetProperty("OCR_PROJECT", value);
                }
            }

            public static bool LimitAllowedIds
            {
                get
                {
                    // This switch and AllowedIds are separate keys, and nothing here ties one to
                    // the other; callers combine them.
                    return Boolean.Parse(Config.GetProperty("LIMIT_ALLOWED_IDS"));
                }
                set
                {
                    Config.SetProperty("LIMIT_ALLOWED_IDS", value);
                }
            }

            public static int[] AllowedIds
            {
                get
                {
                    // A missing key becomes an empty string, which yields an empty array.
                    var s = Config.GetProperty("ALLOWED_IDS") ?? string.Empty;

                    // Each comma-separated entry is trimmed and read as hex when it starts with
                    // "0x" and as decimal otherwise, so "0x10, 7" gives {16, 7}. A malformed entry
                    // throws FormatException when ToArray runs the query.
                    var steps = from a in s.Split(',')
                                where !String.IsNullOrWhiteSpace(a)
                                select Convert.ToInt32(a.Trim(), a.Trim().ToLower().StartsWith("0x") ? 16 : 10);

                    return steps.ToArray();
                }
                set
                {
                    // The ids are written back in decimal, so {16, 7} is stored as "16, 7" and any
                    // hex spelling in the file is lost.
                    string s = String.Join(", ", value);

                    Config.SetProperty("ALLOWED_IDS", s);
                }
            }

            public static int FingerPrintWidth
            {
                get
                {
                    // Width and height are separate Int32 keys, and both must be present for a
                    // reader that needs both values.
                    return Int32.Parse(Config.GetProperty("FINGER_PRINT_WIDTH"));
                }
                set
                {
                    Config.SetProperty("FINGER_PRINT_WIDTH", value);
                }
            }

            public static int FingerPrintHeight
            {
                get
                {
                    return Int32.Parse(Config.GetProperty("FINGER_PRINT_HEIGHT"));
                }
                set
                {
                    Config.SetProperty("FINGER_PRINT_HEIGHT", value);
                }
            }
        }

        public static class BackEnd
        {
            #region Local Properties

            public static ushort ChannelId
            {
                get
                {
                    // UInt16.Parse accepts only 0 to 65535; a negative or larger number throws
                    // OverflowException.
                    return UInt16.Parse(Config.GetProperty("CHANNEL_ID"));
                }
                set
                {
                    Config.SetProperty("CHANNEL_ID", value);
                }
            }

            public static string HeadEndUri
            {
                get
                {
                    return Config.GetProperty("HEADEND_URI");
                }
                set
                {
                    Config.SetProperty("HEADEND_URI", value);
                }
            }

            public static string ClientSslCert
            {
                get
                {
                    return Config.GetProperty("CLIENT_SSL_CERT");
                }
                set
                {
                    Config.SetProperty("CLIENT_SSL_CERT", value);
                }
            }

            public static bool UseSimulatedHeadEnd
            {
                get
                {
                    // Parsed on every access, so switching between the simulated and real head end
                    // takes effect at the next read, with no restart.
                    return Boolean.Parse(Config.GetProperty("USE_SIMULATED_HEADEND"));
                }
                set
                {
                    Config.SetProperty("USE_SIMULATED_HEADEND", value);
                }
            }

            public static string HeadEndIP
            {
                get
                {
                    return Config.GetProperty("HEADEND_IP");
                }
                set
                {
                    Config.SetProperty("HEADEND_IP", value);
                }
            }

            public static int EmmPort
            {
                get
                {
                    // Parsed as a plain Int32, so the getter passes through any 32-bit number the
                    // file holds.
                    return Int32.Parse(Config.GetProperty("EMM_PORT"));
                }
                set
                {
                    Config.SetProperty("EMM_PORT", value);
                }
            }

            public static int EcmPort
            {
                get
                {
                    return Int32.Parse(Config.GetProperty("ECM_PORT"));
                }
                set
                {
                    Config.SetProperty("ECM_PORT", value);
                }
            }

            #endregion
        }

        public static class Controller
        {
            /// <summary>
            /// Unlike every other setting, this value is kept only in memory and is never read from
            /// or written to the ini file. It starts at 0 and lasts only as long as the process.
            /// </summary>
            public static int NumCoresOverride { get; set; }

            public static int DelayFromLiveStream
            {
                get
                {
                    return Int32.Parse(Config.GetProperty("DELAY_FROM_LIVE_STREAM"));
                }
                set
                {
                    Config.SetProperty("DELAY_FROM_LIVE_STREAM", value);
                }
            }

            public static int VideoValidationTimeout
            {
                get
                {
                    return Int32.Parse(Config.GetProperty("VIDEO_VALIDATION_TIMEOUT"));
                }
                set
                {
                    Config.SetProperty("VIDEO_VALIDATION_TIMEOUT", value);
                }
            }

            public static int NumBrowsers
            {
                get
                {
                    // Like the other integers here, it throws on a missing key, so the ini file
                    // must define it before the controller reads it.
                    return Int32.Parse(Config.GetProperty("NUM_BROWSERS"));
                }
                set
                {
                    Config.SetProperty("NUM_BROWSERS", value);
                }
            }

            public static bool VideoValidationDebug
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("VIDEO_VALIDATION_DEBUG"));
                }
                set
                {
                    Config.SetProperty("VIDEO_VALIDATION_DEBUG", value);
                }
            }

            public static int ChangeRate
            {
                get
                {
                    return Int32.Parse(Config.GetProperty("CHANGE_RATE"));
                }
                set
                {
                    Config.SetProperty("CHANGE_RATE", value);
                }
            }

            public static int NumRequiredSnapshots
            {
                get
                {
                    return Int32.Parse(Config.GetProperty("NUM_REQUIRED_SNAPSHOTS"));
                }
                set
                {
                    Config.SetProperty("NUM_REQUIRED_SNAPSHOTS", value);
                }
            }

            public static int MaxParallelJobs
            {
                get
                {
                    return Int32.Parse(Config.GetProperty("MAX_PARALLEL_JOBS"));
                }
                set
                {
                    Config.SetProperty("MAX_PARALLEL_JOBS", value);
                }
            }
        }

        public static class VideoExtractorHandler
        {
            public static string VideoExtractorExPath
            {
                get
                {
                    // Returned as stored; surrounding spaces were trimmed when the file was
                    // loaded, and an empty entry reads as null.
                    return Config.GetProperty("VIDEO_EXTRACTOR_EX_PATH");
                }
                set
                {
                    Config.SetProperty("VIDEO_EXTRACTOR_EX_PATH", value);
                }
            }

            public static int DelayBetweenSnapshots
            {
                get
                {
                    return Int32.Parse(Config.GetProperty("DELAY_BETWEEN_SNAPSHOTS"));
                }
                set
                {
                    Config.SetProperty("DELAY_BETWEEN_SNAPSHOTS", value);
                }
            }
        }

        public static class Activation
        {
            public static bool ActivateEcm
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("ACTIVATE_ECM"));
                }
                set
                {
                    Config.SetProperty("ACTIVATE_ECM", value);
                }
            }
        }

        public static class FingerPrint
        {
            public static FpColor FpCharColor
            {
                get
                {
                    // Both colour settings are FpColor member names matched with case sensitivity;
                    // a number also parses, as with any Enum.Parse.
                    return (FpColor)Enum.Parse(typeof(FpColor), Config.GetProperty("FP_CHAR_COLOR"));
                }

                set
                {
                    Config.SetProperty("FP_CHAR_COLOR", value);
                }
            }

            public static ushort FpRegionHeight
            {
                get
                {
                    // The region size, offsets and duration in this class are parsed as ushort, so
                    // each must lie between 0 and 65535 or UInt16.Parse throws.
                    return UInt16.Parse(Config.GetProperty("FP_REGION_HEIGHT"));
                }
                set
                {
                    Config.SetProperty("FP_REGION_HEIGHT", value);
                }
            }

            public static ushort FpRegionWidth
            {
                get
                {
                    return UInt16.Parse(Config.GetProperty("FP_REGION_WIDTH"));
                }
                set
                {
                    Config.SetProperty("FP_REGION_WIDTH", value);
                }
            }

            public static FpColor FpRegionColor
            {
                get
                {
                    return (FpColor)Enum.Parse(typeof(FpColor), Config.GetProperty("FP_REGION_COLOR"));
                }
                set
                {
                    Config.SetProperty("FP_REGION_COLOR", value);
                }
            }

            public static ushort FpRegionXOffset
            {
                get
                {
                    return UInt16.Parse(Config.GetProperty("FP_REGION_X_OFFSET"));
                }
                set
                {
                    Config.SetProperty("FP_REGION_X_OFFSET", value);
                }
            }

            public static ushort FpRegionYOffset
            {
                get
                {
                    return UInt16.Parse(Config.GetProperty("FP_REGION_Y_OFFSET"));
                }
                set
                {
                    Config.SetProperty("FP_REGION_Y_OFFSET", value);
                }
            }

            public static ushort FpTextXOffset
            {
                get
                {
                    return UInt16.Parse(Config.GetProperty("FP_TEXT_X_OFFSET"));
                }
                set
                {
                    Config.SetProperty("FP_TEXT_X_OFFSET", value);
                }
            }

            public static ushort FpTextYOffset
            {
                get
                {
                    return UInt16.Parse(Config.GetProperty("FP_TEXT_Y_OFFSET"));
                }
                set
                {
                    Config.SetProperty("FP_TEXT_Y_OFFSET", value);
                }
            }

            public static ushort FpDuration
            {
                get
                {
                    return UInt16.Parse(Config.GetProperty("FP_DURATION"));
                }
                set
                {
                    Config.SetProperty("FP_DURATION", value);
                }
            }

            public static bool FpEcm
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("FP_ECM"));
                }
                set
                {
                    Config.SetProperty("FP_ECM", value);
                }
            }

            public static bool IsHex
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("IS_HEX"));
                }
                set
                {
                    Config.SetProperty("IS_HEX", value);
                }
            }

            public static int MaximumFpAllowed
            {
                get
                {
                    // Parsed as Int32 with no lower or upper bound applied here.
                    return Int32.Parse(Config.GetProperty("MAXIMUM_FP_ALLOWED"));
                }
                set
                {
                    Config.SetProperty("MAXIMUM_FP_ALLOWED", value);
                }
            }
        }

        public static class Osd
        {
            public static int OsdDuration
            {
                get
                {
                    return Int32.Parse(Config.GetProperty("OSD_DURATION"));
                }
                set
                {
                    Config.SetProperty("OSD_DURATION", value);
                }
            }

            public static byte OsdLanguage
            {
                get
                {
                    // Byte.Parse accepts only 0 to 255; larger or negative numbers throw
                    // OverflowException.
                    return Byte.Parse(Config.GetProperty("OSD_LANGUAGE"));
                }
                set
                {
                    Config.SetProperty("OSD_LANGUAGE", value);
                }
            }

            public static string OsdText
            {
                get
                {
                    // Text loaded from the file has its leading and trailing spaces trimmed, so
                    // padding in the ini entry is lost. An empty entry reads as null.
                    return Config.GetProperty("OSD_TEXT");
                }
                set
                {
                    Config.SetProperty("OSD_TEXT", value);
                }
            }

            public static bool OsdEcm
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("OSD_ECM"));
                }
                set
                {
                    Config.SetProperty("OSD_ECM", value);
                }
            }

            public static bool OsdByMark
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("OSD_BY_MARK"));
                }
                set
                {
                    Config.SetProperty("OSD_BY_MARK", value);
                }
            }

            public static bool OsdMarkByEcm
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("OSD_MARK_BY_ECM"));
                }
                set
                {
                    Config.SetProperty("OSD_MARK_BY_ECM", value);
                }
            }
        }

        public static class Termination
        {
            public static uint TerminateDuration
            {
                get
                {
                    // UInt32.Parse rejects negative numbers with OverflowException.
                    return UInt32.Parse(Config.GetProperty("TERMINATE_DURATION"));
                }
                set
                {
                    Config.SetProperty("TERMINATE_DURATION", value);
                }
            }

            public static bool TerminateEcm
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("TERMINATE_ECM"));
                }
                set
                {
                    Config.SetProperty("TERMINATE_ECM", value);
                }
            }

            public static bool TerminateByMark
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("TERMINATE_BY_MARK"));
                }
                set
                {
                    Config.SetProperty("TERMINATE_BY_MARK", value);
                }
            }

            public static bool TerminateMarkByEcm
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("TERMINATE_MARK_BY_ECM"));
                }
                set
                {
                    Config.SetProperty("TERMINATE_MARK_BY_ECM", value);
                }
            }

            public static AllowStepAfterOptions TerminateAllowAfter
            {
                get
                {
                    // Uses the same AllowStepAfterOptions enum as
                    // ForensicEvidence.FeAutomaticallyAfter, but the two values are stored under
                    // separate keys.
                    return (AllowStepAfterOptions)Enum.Parse(typeof(AllowStepAfterOptions), Config.GetProperty("TERMINATE_ALLOW_AFTER"));
                }
                set
                {
                    Config.SetProperty("TERMINATE_ALLOW_AFTER", value);
                }
            }

            public static TerminationTypes TerminationType
            {
                get
                {
                    // The key is TERMINATE_TYPE, which does not follow the property name; the
                    // getter and setter must keep using the same key.
                    return (TerminationTypes)Enum.Parse(typeof(TerminationTypes), Config.GetProperty("TERMINATE_TYPE"));
                }
                set
                {
                    Config.SetProperty("TERMINATE_TYPE", value);
                }
            }

            public static bool TerminateWithForensicEvidence
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("TERMINATE_WITH_FORENSIC_EVIDENCE"));
                }
                set
                {
                    Config.SetProperty("TERMINATE_WITH_FORENSIC_EVIDENCE", value);
                }
            }
        }

        public static class ForensicEvidence
        {
            public static ushort FeChannelNumber
            {
                get
                {
                    // Like BackEnd.ChannelId, this is parsed as ushort and limited to 0 to 65535.
                    return UInt16.Parse(Config.GetProperty("FE_CHANNEL_NUMBER"));
                }
                set
                {
                    Config.SetProperty("FE_CHANNEL_NUMBER", value);
                }
            }

            public static bool FeEcm
            {
                get
                {
                    return Boolean.Parse(Config.GetProperty("FE_ECM"));
                }
                set
                {
                    Config.SetProperty("FE_ECM", value);
                }
            }

            public static AllowStepAfterOptions FeAutomaticallyAfter
            {
                get
                {
                    return (AllowStepAfterOptions)Enum.Parse(typeof(AllowStepAfterOptions), Config.GetProperty("FE_AUTOMATICALLY_AFTER"));
                }
                set
                {
                    Config.SetProperty("FE_AUTOMATICALLY_AFTER", value);
                }
            }
        }

        public static class MonitorUi
        {
            public static string MonitorUiAppPath
            {
                get
                {
                    return Config.GetProperty("MONITOR_UI_APP_PATH");
                }
                set
                {
                    Config.SetProperty("MONITOR_UI_APP_PATH", value);
                }
            }

            public static int MonitorUiCommunicationPort
            {
                get
                {
                    // Parsed as Int32 without a port-range limit, like the other port settings.
                    return Int32.Parse(Config.GetProperty("MONITOR_UI_COMMUNICATION_PORT"));
                }
                set
                {
                    Config.SetProperty("MONITOR_UI_COMMUNICATION_PORT", value);
                }
            }
            public static int MaxUrlsToDisplay
            {
                get
                {
                    // Read on each access, so a new value takes effect at the next read.
                    return Int32.Parse(Config.GetProperty("MAX_URLS_TO_DISPLAY"));
                }
                set
                {
                    Config.SetProperty("MAX_URLS_TO_DISPLAY", value);
                }
            }
        }
        #endregion
    }
}
