using System;
using System.Collections.Generic;
using System.Threading;
using IEX.Utilities;
using Newtonsoft.Json.Linq;
using Ralnoren.Common.DataStructures;
using System.Linq;
using Ralnoren.Common.Utilities;
using System.IO;

/// <summary>
/// Contains the main controller of VEController service that manages all VEHandlers. VEController approach
/// is to represent itself the singleton object, although its instances are more then one.
/// </summary>
namespace Ralnoren.VideoExtractor.VEController
{
    /// <summary>
    /// Represents URLId dictionary that mapped to VEHandlers
    /// </summary>
    internal class URLsDictionary : Dictionary<int, VEHandler>
    {
        public URLsDictionary() : base()
        {
        }
    }

    /// <summary>
    /// Represents VEHandlers dictionary that mapped to URLIds List objects
    /// </summary>
    internal class VEDictionary : Dictionary<VEHandler, List<int>>
    {
        public VEDictionary() : base()
        {
        }
    }

    /// <summary>
    /// Represents the main class of VEController service
    /// </summary>
    public sealed class VEController
    {
        /// <summary>
        /// Represents the VEHandler constructor maximum timeout
        /// </summary>
        private const int VEH_READY_TIMEOUT = 30000; // ms

        /// <summary>
        /// Represents the VEController singleton instance
        /// </summary>
        private static volatile VEController instance;

        /// <summary>
        /// Represents VEController object to lock against multi threads when instantiate new instance
        /// </summary>
        private static object lockInstantiation = new Object();

        /// <summary>
        /// Represents VEDictionary type object that holds VEHandlers and their assigned urlids
        /// </summary>
        private VEDictionary veHandlers;

        /// <summary>
        /// Represents a handler that fires once display status changed per urlId
        /// </summary>
        public event SetDisplayUpdateEventHandler SetDisplayUpdate;

        /// <summary>
        /// Represents a handler that fires once display updates with new snapshot
        /// </summary>
        public event DisplaySnapshotEventHandler Snapshot;

        /// <summary>
        /// Singletone manage instance property
        /// </summary>
        public static VEController Instance
        {
            // Double-checked locking: the volatile field and the second null check inside the lock
            // let only one thread construct the controller. If the constructor throws, instance
            // stays null and the next read tries again.
            get
            {
                if (instance == null)
                {
                    lock (lockInstantiation)
                    {
                        if (instance == null)
                        {
                            instance = new VEController();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Gets a new or updated URLObject array and stops to snapshot old assigned URLObject's and start snapshots on their new URLObject representation
        /// </summary>
        /// <param name="urlObjs">An URLObject array that represents a full new set of demanded browsers</param>
        /// <returns>Returns a List object of URLStatus</returns>
        public List<URLStatus> SetDisplayingURLs(List<URLObject> urlObjs)
        {
            Tracer.Write(Tracer.TraceLevel.Debug, string.Format("Enter to VEController API named SetDisplayingURLs with urlObjs:  = {0}.", urlObjs == null ? "null" : string.Join(",", urlObjs)), "Ralnoren");

            // Null means no URL is wanted, so every assigned URL is closed.
            if (urlObjs == null)
                urlObjs = new List<URLObject>();

            // switch off un-demanded urls
            List<int> alreadyRequestedUrlIds;
            // The assigned ids are copied under the lock. The diff below works from this copy.
            lock (veHandlers) // locking VEDictionary in Controller
            { alreadyRequestedUrlIds = veHandlers.SelectMany(x => x.Value).ToList(); } // ids already saved in dictionary
            List<URLObject> urlToOpen = null;
            List<int> urlToClose = null;
            // If an exception is raised here, any list not yet built stays null, and its step
            // below only logs.
            try
            {
                // Ids present in both lists are left untouched. Example: assigned {1, 2} and
                // requested {2, 3} open 3 and close 1. A URLId listed twice in urlObjs is opened
                // twice.
                urlToOpen = urlObjs.Where(x => !alreadyRequestedUrlIds.Contains(x.URLId)).ToList(); // objects that are not yet in dictionary
                urlToClose = alreadyRequestedUrlIds.Where(x => !urlObjs.Select(y => y.URLId).Contains(x)).ToList(); // ids that should be removed from dictionary
            }
            catch { }
            if (urlToClose != null)
            {
                foreach (int urlId in urlToClose)
                {
                    VEHandler veHandler = null;
                    try
                    {
                        // Single throws when no handler, or more than one, holds the id. That is
                        // logged below and the loop goes on to the next id.
                        var veHandlerEntry = veHandlers.Where(x => x.Value.Contains(urlId)).Single();
                        veHandler = veHandlerEntry.Key;
                        // The id is unassigned before the stop request is sent, so it no longer
                        // counts against the handler even if StopSnapshots throws.
                        lock (veHandlers) // locking VEDictionary in Controller
                        { veHandlers[veHandler].Remove(urlId); }
                        // This only stops snapshots. The unload is requested when the handler
                        // reports a successful stop (VEHandlerStopSnapshotsUpdated).
                        veHandler.StopSnapshots(new List<int>() { urlId });
                    }
                    catch (Exception ex)
                    {
                        Tracer.Write(Tracer.TraceLevel.Error, "Couldn't stop url.  URLId: " + urlId + (veHandler == null ? " was not opened in any of video extractors." : " couldn't stop its snapshots."), ex, "Ralnoren");
                    }
                }
            }
            else
            {
                Tracer.Write(Tracer.TraceLevel.Information, "Nothing to turn off", "Ralnoren");
            }

            // distribute new urls into diferent engines for loading
            if (urlToOpen != null)
            {
                foreach (URLObject urlObj in urlToOpen)
                {
                    VEHandler veHandlerToDemandNewUrl;
                    lock (veHandlers) // locking VEDictionary in Controller
                    {
                        // Picks the handler with the fewest URLs and records the assignment in the
                        // same lock, so concurrent calls see the new counts. Example: A has 2 and
                        // B has 1, so B is picked; ties go to the first in enumeration order. With
                        // no handlers, First throws and the exception leaves this method.
                        veHandlerToDemandNewUrl = veHandlers.OrderBy(entry => entry.Value.Count).First().Key; // getting hanler with less URLs assigned
                        veHandlers[veHandlerToDemandNewUrl].Add(urlObj.URLId);
                    }
                    // Sent outside the lock. If LoadURLs throws, the id stays assigned and the
                    // exception leaves this method.
                    veHandlerToDemandNewUrl.LoadURLs(new List<URLObject>() { urlObj });
                }
            }
            else
            {
                Tracer.Write(Tracer.TraceLevel.Information, "Nothing to turn on", "Ralnoren");
            }

            // Always returns an empty list. Outcomes arrive later as SetDisplayUpdate events.
            return new List<URLStatus>();
        }

        /// <summary>
        /// Disposes the current instance and immidietly recreate new one in instance property calling
        /// </summary>
        public void Reset()
        {
            Tracer.Write(Tracer.TraceLevel.Debug, "Enter to VEController API named Reset.", "Ralnoren");
            // DisposeController clears instance, so reading Instance builds a new controller. Its
            // constructor may throw ControllerException.
            DisposeController();
            var dummy =  Instance;  // to recreate new singleton
        }

        /// <summary>
        /// Disposes the current instance and its Browsers
        /// </summary>
        public void Dispose()
        {
            Tracer.Write(Tracer.TraceLevel.Debug, "Enter to VEController API named Dispose.", "Ralnoren");
            // Afterwards instance is null, and the next Instance read builds a new controller.
            DisposeController();
        }

        /// <summary>
        /// Creates new instance of VEController by running new instances of VEHandlers, dependent on NumBrowsers.
        /// </summary>
        private VEController()
        {
            // Handlers are created one after another, each waiting up to VEH_READY_TIMEOUT. With
            // NumBrowsers=2, start-up can take up to 2 × 30 s = 60 s.
            Tracer.Write(Tracer.TraceLevel.Information, "Creating new VEController", "Ralnoren");
            int numOfBrowsers = Config.Controller.NumBrowsers;
            // The dictionary must exist before CreateVEHandler runs, because the Ready callback
            // adds to it.
            veHandlers = new VEDictionary();

            for (int i = 0; i < numOfBrowsers; i++)
            {
                try
                {
                    Tracer.Write(Tracer.TraceLevel.Information, "Creating new Video Extractor (" + i + ")", "Ralnoren");
                    // A handler enters veHandlers when its Ready event fires (VEHandlerReady), not
                    // when it is created.
                    CreateVEHandler();
                }
                catch (Exception ex)
                {
                    // In case one of the VEH creations failed we must clear the current This object.
                    // This means that none of the VEHs get to be created and we reset the whole process.
                    Tracer.Write(Tracer.TraceLevel.Information, "Disposing the controller because a Video Extractor Handler couldn't be create.", "Ralnoren");
                    // Disposes the handlers already created. The constructor has not returned, so
                    // instance is still null.
                    DisposeController();
                    throw new ControllerException("Couldn't create Video Extractor Handler.", ex);
                }
            }
        }

        /// <summary>
        /// Internal method to run new VEHandler and wait until its constructor got ready
        /// </summary>
        private void CreateVEHandler()
        {
            // Set from the Ready callback, which runs on a thread-pool thread.
            ManualResetEvent veHandlersIsReady = new ManualResetEvent(false);
            VEHandler veHandler = new VEHandler();

            // The handler is registered before the signal, so once WaitOne returns it is already
            // in veHandlers.
            veHandler.Ready += new ReadyEventHandler(sender =>
            {
                VEHandlerReady(sender);
                veHandlersIsReady.Set();
            });
            // All events are subscribed before Start, so no message from the extension arrives
            // without a handler.
            veHandler.UrlReady += new URLReadyEventHandler(VEHandlerUrlReady);
            veHandler.NoVideoObject += new NoVideoObjectEventHandler(VEHandlerNoVideoObject);
            veHandler.StartSnapshotsUpdated += new URLsUpdatedEventHandler(VEHandlerStartSnapshotsUpdated);
            veHandler.SnapshotReady += new SnapshotReadyEventHandler(VEHandlerSnapshotReady);
            veHandler.StopSnapshotsUpdated += new URLsUpdatedEventHandler(VEHandlerStopSnapshotsUpdated);
            veHandler.UnloadURLsUpdated += new URLsUpdatedEventHandler(VEHandlerUnloadURLsUpdated);

            try
            {
                veHandler.Start();
            }
            catch (Exception ex)
            {
                // Dispose also closes any chromium copy that Start opened.
                veHandler.Dispose();
                veHandlersIsReady.Close();
                throw ex;
            }
            

            // await ready event
            Tracer.Write(Tracer.TraceLevel.Info, "Video Extractor Handler has started but is not ready yet. Now waiting for Ready event...", "Ralnoren");
            // Ready comes only after the extension connects and answers SetPreferences.
            if (!veHandlersIsReady.WaitOne(VEH_READY_TIMEOUT))
            {
                veHandler.Dispose();
                veHandlersIsReady.Close();
                throw new Exception(String.Format("Did not get ready events from Video Extractor Handlers within {0} ms.", VEH_READY_TIMEOUT));
            }
            veHandlersIsReady.Close();
            Tracer.Write(Tracer.TraceLevel.Info, "Video Extractor Handler is now ready.", "Ralnoren");
        }

        /// <summary>
        /// Std handler of VEHandler Ready event.
        /// </summary>
        /// <param name="sender">VEHandler trigger of this event</param>
        private void VEHandlerReady(VEHandler sender)
        {
            // Add throws if the handler is already present. That happens on a second Ready after a
            // reconnect; the entry and its ids stay as they were, and VEHandler's invoker logs the
            // error.
            lock (veHandlers) // locking VEDictionary in Controller
            {
                veHandlers.Add(sender, new List<int>());
            }
        }

        /// <summary>
        /// Std handler of VEHandler UrlReady event, only generate a urlStataus event.
        /// </summary>
        /// <param name="sender">VEHandler trigger of this event</param>
        /// <param name="videoObj">VideoObject object</param>
        private void VEHandlerUrlReady(VEHandler sender, VideoObject videoObj)
        {
            // A null video object is logged as "<null>" and otherwise ignored.
            string urlId = videoObj != null ? videoObj.URLId.ToString() : "<null>";
            Tracer.Write(Tracer.TraceLevel.Info, "URLId: " + urlId + " is ready (after cleaning).", "Ralnoren");
            // Snapshots are requested as soon as the URL is loaded, and UrlDidLoad is sent after
            // that request. If StartSnapshots throws, the invoker logs it and no status is sent.
            if (videoObj == null)
            {
                return;
            }
            // starting to snapshot this url.
            sender.StartSnapshots(new List<int>() { videoObj.URLId });
            SendEvent(SetDisplayUpdate, videoObj.URLId, DisplayUrlStatus.UrlDidLoad);
        }

        /// <summary>
        /// Std handler of VEHandler NoVideoObject event
        /// </summary>
        /// <param name="sender">VEHandler trigger of this event</param>
        /// <param name="urlId">URLId object</param>
        private void VEHandlerNoVideoObject(VEHandler sender, int urlId)
        {
            Tracer.Write(Tracer.TraceLevel.Info, "URLId: " + urlId + " has no video object (or it is of size 0).", "Ralnoren");
            // Unload is requested first. If there is no connection, UnloadURLs throws and the
            // rest, including the status event, is skipped.
            sender.UnloadURLs(new List<int>() { urlId }); // attempt to prevent memory leak
            // An id not assigned to this handler is only logged, but the status is still sent.
            if (veHandlers[sender].Contains(urlId))
            {
                lock (veHandlers) // locking VEDictionary in Controller
                {
                    veHandlers[sender].Remove(urlId);
                }
            }
            else
            {
                Tracer.Write(Tracer.TraceLevel.Warning, "URLId: \"" + urlId + "\" has never being asked for validate NoVideoObject event is not make sense.", "Ralnoren");
            }
            SendEvent(SetDisplayUpdate, urlId, DisplayUrlStatus.NoVideoObject);
        }

        /// <summary>
        /// Std handler of VEHandler StartSnapshotsUpdated event
        /// </summary>
        /// <param name="sender">VEHandler trigger of this event</param>
        /// <param name="urls">A List object of URLStatus class. Represents all URL states.</param>
        private void VEHandlerStartSnapshotsUpdated(VEHandler sender, List<URLStatus> urls)
        {
            // A null list is treated as empty, and the null case is logged after the loop.
            foreach (URLStatus url in urls ?? new List<URLStatus>())
            {
                // A nonzero ErrorCode means failure. The URL is unloaded and unassigned, so the
                // handler's count drops and it can take new URLs.
                if (url.ErrorCode != 0)
                {
                    Tracer.Write(Tracer.TraceLevel.Warning, "URLId: " + url.URLId + " couldn't start snapshots. Error code: " + url.ErrorCode + ". Error message from Video Extractor: " + url.ErrorMessage, "Ralnoren");
                    sender.UnloadURLs(new List<int>() { url.URLId }); // attempt to prevent memory leak
                    lock (veHandlers) // locking VEDictionary in Controller
                    {
                        veHandlers[sender].Remove(url.URLId);
                    }
                    SendEvent(SetDisplayUpdate, url.URLId, DisplayUrlStatus.UnknownError);
                    continue;
                }
                SendEvent(SetDisplayUpdate, url.URLId, DisplayUrlStatus.SnapshotsWillStart);
            }
            if (urls == null)
            {
                Tracer.Write(Tracer.TraceLevel.Info, "Snapshots started with no urls array", "Ralnoren");
                return;
            }
            Tracer.Write(Tracer.TraceLevel.Info, "Snapshots started with urls array in length of " + urls.Count, "Ralnoren");
        }

        /// <summary>
        /// Std handler of VEHandler SnapshotReady event
        /// </summary>
        /// <param name="sender">VEHandler trigger of this event</param>
        /// <param name="urlId">URLId of the snapshot</param>
        /// <param name="imageMs">The stream that holds the snapshot image</param>
        private void VEHandlerSnapshotReady(VEHandler sender, int urlId, MemoryStream imageMs)
        {
            SendEvent(Snapshot, urlId, imageMs);
        }

        /// <summary>
        /// Std handler of VEHandler StopSnapshotsUpdated event
        /// </summary>
        /// <param name="sender">VEHandler trigger of this event</param>
        /// <param name="urls">A List object of URLStatus class. Represents all URL states.</param>
        private void VEHandlerStopSnapshotsUpdated(VEHandler sender, List<URLStatus> urls)
        {
            foreach (URLStatus url in urls ?? new List<URLStatus>())
            {
                // After a failed stop, the URL stays loaded and only an error status is sent.
                // After a successful stop, an unload is requested, and UrlDidUnLoad follows from
                // VEHandlerUnloadURLsUpdated.
                if (url.ErrorCode != 0)
                {
                    Tracer.Write(Tracer.TraceLevel.Warning, "URLId: " + url.URLId + " couldn't stop snapshots. Error code: " + url.ErrorCode + ". Error message from Video Extractor: " + url.ErrorMessage, "Ralnoren");
                    SendEvent(SetDisplayUpdate, url.URLId, DisplayUrlStatus.UnknownError);
                    continue;
                }
                sender.UnloadURLs(new List<int>() { url.URLId }); // attempt to prevent memory leak
                SendEvent(SetDisplayUpdate, url.URLId, DisplayUrlStatus.SnapshotsWillStop);
            }
            if (urls == null)
            {
                Tracer.Write(Tracer.TraceLevel.Info, "Snapshots stopped with no urls array", "Ralnoren");
                return;
            }
            Tracer.Write(Tracer.TraceLevel.Info, "Snapshots stopped with urls array in length of " + urls.Count, "Ralnoren");
        }

        /// <summary>
        /// Std handler of VEHandler UnloadURLsUpdated event
        /// </summary>
        /// <param name="sender">VEHandler trigger of this event</param>
        /// <param name="urls">A List object of URLStatus class. Represents all URL states.</param>
        private void VEHandlerUnloadURLsUpdated(VEHandler sender, List<URLStatus> urls)
        {
            // Leaves veHandlers untouched. The ids were already unassigned when the close or
            // failure was handled.
            foreach (URLStatus url in urls ?? new List<URLStatus>())
            {
                if (url.ErrorCode != 0)
                {
                    Tracer.Write(Tracer.TraceLevel.Warning, "URLId: " + url.URLId + " couldn't unload URL. Error code: " + url.ErrorCode + ". Error message from Video Extractor: " + url.ErrorMessage, "Ralnoren");
                    SendEvent(SetDisplayUpdate, url.URLId, DisplayUrlStatus.UnknownError);
                    continue;
                }
                SendEvent(SetDisplayUpdate, url.URLId, DisplayUrlStatus.UrlDidUnLoad);
            }
            if (urls == null)
            {
                Tracer.Write(Tracer.TraceLevel.Info, "Unload URLs sent with no urls array", "Ralnoren");
                return;
            }
            Tracer.Write(Tracer.TraceLevel.Info, "Unload URLs sent with urls array in length of " + urls.Count, "Ralnoren");
        }

        /// <summary>
        /// Internal method that sends SetDisplayUpdate event if there is at least one listener. A failure of the listeners is logged.
        /// </summary>
        /// <param name="eventToSend">Well, an event to send :]</param>
        /// <param name="urlId">URLId the status belongs to</param>
        /// <param name="status">The new display status</param>
        private void SendEvent(SetDisplayUpdateEventHandler eventToSend, int urlId, DisplayUrlStatus status)
        {
            // eventToSend is the event field, so null means no subscriber, which is logged rather
            // than thrown. If a subscriber throws, it is logged and the later subscribers in the
            // invocation list are not called.
            Tracer.Write(Tracer.TraceLevel.Verbose, String.Format("Sending SetDisplayUpdate event to Engine: urlId: {0}, status: {1}", urlId, status.ToString()), "Ralnoren");
            if (eventToSend == null)
            {
                Tracer.Write(Tracer.TraceLevel.Error, "Given SetDisplayUpdate event is null", "Ralnoren");
                return;
            }
            try
            {
                eventToSend(new SetDisplayUpdateArgs(urlId, status));
            }
            catch (Exception ex)
            {
                Tracer.Write(Tracer.TraceLevel.Warning, "Event couldn't invoke.", ex, "Ralnoren");
            }
        }

        /// <summary>
        /// Internal method that sends DisplaySnapshot event if there is at least one listener. A failure of the listeners is logged.
        /// </summary>
        /// <param name="eventToSend">Well, an event to send :]</param>
        /// <param name="urlId">URLId the snapshot belongs to</param>
        /// <param name="imageMs">The stream that holds the snapshot image</param>
        private void SendEvent(DisplaySnapshotEventHandler eventToSend, int urlId, MemoryStream imageMs)
        {
            Tracer.Write(Tracer.TraceLevel.Information, String.Format("Sending DisplaySnapshot event to Engine: urlId: {0}", urlId), "Ralnoren");
            if (eventToSend == null)
            {
                Tracer.Write(Tracer.TraceLevel.Error, "Given DisplaySnapshot event is null", "Ralnoren");
                return;
            }
            try
            {
                // The bytes are copied out and the stream disposed here, so subscribers get only
                // the byte array.
                byte[] imgBytes = imageMs.ToArray();
                imageMs.Dispose();
                eventToSend(new DisplaySnapshotArgs(urlId, imgBytes));
            }
            catch (Exception ex)
            {
                Tracer.Write(Tracer.TraceLevel.Warning, "Event couldn't invoke.", ex, "Ralnoren");
            }
        }

        /// <summary>
        /// Internal method that disposes current object
        /// </summary>
        private void DisposeController()
        {
            // veHandlers may already be null after an earlier dispose; then nothing is iterated.
            // Each handler's Dispose closes its client, server and chromium copy.
            foreach (KeyValuePair<VEHandler, List<int>> entry in veHandlers ?? new VEDictionary())
            {
                VEHandler veHandlerFromEntry = entry.Key;
                veHandlerFromEntry.Dispose();
            }
            if (veHandlers != null) veHandlers.Clear();
            veHandlers = null;
            // Clearing instance makes the next Instance read build a new controller. veHandlers is
            // null from here on, so this object is not used again; callers go through Instance.
            instance = null;
        }
    }

    /// <summary>
    /// Represents the custom exception class of VEController errors. General usage for throwing exceptions from VEController.
    /// </summary>
    public class ControllerException : Exception
    {
        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="message">Exception message</param>
        public ControllerException(String message) : base(message) { }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="ex">Inner exception</param>
        public ControllerException(String message, Exception ex) : base(message, ex) { }
    }
}
