/*
 * Exposes the video extractor controller over a WCF duplex session. Each client session gets its
 * own DuplexVEService, which forwards the client's calls to the controller from
 * VEController.Instance. It also relays the controller's SetDisplayUpdate and Snapshot events back
 * through that client's callback channel. The constructor must run inside an operation context to
 * capture the callback and subscribe; Reset subscribes again, and closing the session
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using IEX.Utilities;
using Ralnoren.VideoExtractor.VEController;
using Ralnoren.Common.DataStructures;

namespace Ralnoren.VideoExtractor.WCFLibrary
{
    /// <summary>
    /// Sessions are required because the callback channel and the per-session service instance both
    /// depend on one; the callback interface below is what clients implement to receive events.
    /// </summary>
    [ServiceContract(
        CallbackContract = typeof(IDuplexVEServiceCallback), 
        SessionMode = SessionMode.Required)]
    public interface IDuplexVEService
    {
        [OperationContract(IsOneWay=false)]
        List<URLStatus> SetDisplayingURLs(List<URLObject> urlObjs);

        [OperationContract(IsOneWay = true)]
        void Reset();

        [OperationContract(IsOneWay = true)]
        void Dispose();

        /// <summary>
        /// Two-way so the client waits for a reply; a call that returns at all shows the session
        /// still works.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool IsConnected();
    }

    [ServiceContract]
    public interface IDuplexVEServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        void SetDisplayUpdateEventHandler(SetDisplayUpdateArgs args);

        [OperationContract(IsOneWay = true)]
        void DisplaySnapshotEventHandler(DisplaySnapshotArgs args);

    }

    [ServiceBehavior(InstanceContextMode=InstanceContextMode.PerSession)]
    public class DuplexVEService : IDuplexVEService
    {
        /// <summary>
        /// Shared by both event handlers, which lock on it so only one callback call is sent at a
        /// time.
        /// </summary>
        IDuplexVEServiceCallback Callback;
        VEController.VEController Controller;

        public DuplexVEService()
        {
            try
            {
                this.Callback = OperationContext.Current.GetCallbackChannel<IDuplexVEServiceCallback>();
                // Open the callback channel here; the callbacks lock it, so that events of several threads don't race to open it on first use.
                if (((ICommunicationObject)this.Callback).State == CommunicationState.Created)
                {
                    ((ICommunicationObject)this.Callback).Open();
                }

                this.Controller = VEController.VEController.Instance;
                this.Controller.SetDisplayUpdate += Instance_SetDisplayUpdate;
                this.Controller.Snapshot += Instance_Snapshot;
                // The session leaves the controller's events when it ends.
                OperationContext.Current.InstanceContext.Closed += Session_Closed;
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown, so the instance can exist with the
                // callback or controller left unset.
                Tracer.Write(Tracer.TraceLevel.ERR, "WCF", ex, "Ralnoren");
            }
        }


        public List<URLStatus> SetDisplayingURLs(List<URLObject> urlObjs)
        {
            return VEController.VEController.Instance.SetDisplayingURLs(urlObjs);
        }

        public void Reset()
        {
            VEController.VEController.Instance.Reset();
            // Instance is read again after the reset, so the handlers attach to whatever object it
            // now returns, and Session_Closed later detaches from that one.
            this.Controller = VEController.VEController.Instance;
            this.Controller.SetDisplayUpdate += Instance_SetDisplayUpdate;
            this.Controller.Snapshot += Instance_Snapshot;
        }

        public void Dispose()
        {
            VEController.VEController.Instance.Dispose();
        }

        private void Session_Closed(object sender, EventArgs e)
        {
            this.Controller.SetDisplayUpdate -= Instance_SetDisplayUpdate;
            this.Controller.Snapshot -= Instance_Snapshot;
        }

        private void Instance_Snapshot(DisplaySnapshotArgs args)
        {
            lock (this.Callback)
            {
                this.Callback.DisplaySnapshotEventHandler(args);
            }
        }

        private void Instance_SetDisplayUpdate(SetDisplayUpdateArgs args)
        {
            lock (this.Callback)
            {
                this.Callback.SetDisplayUpdateEventHandler(args);
            }
        }

        public bool IsConnected()
        {
            return true;
        }
    }
}
