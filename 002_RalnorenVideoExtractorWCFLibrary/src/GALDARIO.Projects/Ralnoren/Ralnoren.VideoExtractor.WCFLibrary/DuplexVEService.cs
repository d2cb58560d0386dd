using System;
using System.Collections.Generic;
using System.ServiceModel;
using IEX.Utilities;
using Ralnoren.VideoExtractor.VEController;
using Ralnoren.Common.DataStructures;

namespace Ralnoren.VideoExtractor.WCFLibrary
{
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
        IDuplexVEServiceCallback Callback;

        public DuplexVEService()
        {
            try
            {
                this.Callback = OperationContext.Current.GetCallbackChannel<IDuplexVEServiceCallback>();
                // Open the callback channel here, so that events of several threads don't race to open it on first use.
                if (((ICommunicationObject)this.Callback).State == CommunicationState.Created)
                {
                    ((ICommunicationObject)this.Callback).Open();
                }

                VEController.VEController.Instance.SetDisplayUpdate += Instance_SetDisplayUpdate;
                VEController.VEController.Instance.Snapshot += Instance_Snapshot;
            }
            catch (Exception ex)
            {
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
            VEController.VEController.Instance.SetDisplayUpdate += Instance_SetDisplayUpdate;
            VEController.VEController.Instance.Snapshot += Instance_Snapshot;
        }

        public void Dispose()
        {
            VEController.VEController.Instance.Dispose();
        }

        private void Instance_Snapshot(DisplaySnapshotArgs args)
        {
            this.Callback.DisplaySnapshotEventHandler(args);
        }

        private void Instance_SetDisplayUpdate(SetDisplayUpdateArgs args)
        {
            this.Callback.SetDisplayUpdateEventHandler(args);
        }

        public bool IsConnected()
        {
            return true;
        }
    }
}
