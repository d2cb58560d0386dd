using Fleck;
using IEX.Utilities;
using Newtonsoft.Json;
using Ralnoren.Common.DataStructures;
using Ralnoren.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Ralnoren.VideoExtractor.VEController
{
    #region VEHandler class

    /// <summary>
    /// Controls the Video Extractor running inside chromium-portable over a websocket connection.
    /// </summary>
    public class VEHandler : IDisposable
    {

        #region private fields

        /// <summary>
        /// IsConnected requires both wss and remoteVideoExtractor to be set.
        /// </summary>
        private WebSocketServer wss;
        private IWebSocketConnection remoteVideoExtractor;
        /// <summary>
        /// Fixed for the handler's lifetime. It also names the chromium copy "VEH_&lt;port&gt;", so
        /// Dispose closes the same copy that StartChromium opened.
        /// </summary>
        private int wsPort;

        #endregion

        #region public methods

        /// <summary>
        /// Initialzes a new instance of the VideExtractor.VEController.VEHandler class.
        /// </summary>
        public VEHandler()
        {
            // The port is picked here and bound in Start.
            wsPort = GetFreePort();
        }

        /// <summary>
        /// Starts websocket and listens for connection and starts chromium-portable
        /// </summary>
        public void Start()
        {
            Tracer.Write(Tracer.TraceLevel.Informational, "Starting Video Extractor Handler...", "Ralnoren");

            // If there handler is already started, we can't start again.
            if (IsConnected == true)
            {
                throw new VEHandlerException("Video Extractor handler is already started.");
            }

            // Init websocket and listen to new connection.
            wss = new WebSocketServer("ws://" + IPAddress.Loopback + ":" + wsPort);
            // Fleck calls this once per incoming connection, and the callbacks run on Fleck's
            // threads.
            wss.Start((socket) =>
            {
                socket.OnOpen = () =>
                {
                    Tracer.Write(Tracer.TraceLevel.Debug, "Server connect.", "Ralnoren");
                    // A new connection replaces the current one, and the old one is closed first.
                    // SetPreferences is sent on every connection, and its reply raises Ready.
                    if (IsConnected)
                    {
                        remoteVideoExtractor?.Close();
                        Tracer.Write(Tracer.TraceLevel.Warning, "Client changed.", "Ralnoren");
                    }

                    remoteVideoExtractor = socket;
                    SetPreferences();
                };

                socket.OnClose = () =>
                {
                    Tracer.Write(Tracer.TraceLevel.Debug, "Server disconnect.", "Ralnoren");
                    // Only the current connection is cleared: a replaced client may close after the new one is stored.
                    Interlocked.CompareExchange(ref remoteVideoExtractor, null, socket);
                };

                // Every message from this connection goes through OnServerReceive.
                socket.OnMessage = OnServerReceive;
            });

            // Start chromium process for receiving urls to check.
            try
            {
                // Chromium receives the port in its start URL, which is how the extension finds
                // this server.
                StartChromium();
            }
            catch (Exception ex)
            {
                throw new VEHandlerException("Cannot start Video Extractor. Starting chromium process has failed.", ex);
            }

            Tracer.Write(Tracer.TraceLevel.Notice, "Start Video Extractor has done.", "Ralnoren");
        }

        /// <summary>
        /// Notifies Video Extractor to load the urls denoted by the urlObjects parameter.
        /// </summary>
        /// <param name="urlObjects">It contains all urls to load.</param>
        public void LoadURLs(List<URLObject> urlObjects)
        {
            // The send methods throw VEHandlerException when there is no client, and callers
            // handle it. The null-conditional Send covers a connection that drops between the
            // check and the send.
            if (IsConnected == false)
            {
                throw new VEHandlerException("There is no connection between client and server.");
            }

            VideoExtractorAPIs.LoadURLs apiObj = new VideoExtractorAPIs.LoadURLs(urlObjects);
            string json = JsonConvert.SerializeObject(apiObj);
            remoteVideoExtractor?.Send(json);
        }

        /// <summary>
        /// Notifies Video Extractor to unload urls denoted by the urlIds parameter.
        /// </summary>
        /// <param name="urlIds">It contains all url ids to unload.</param>
        public void UnloadURLs(List<int> urlIds)
        {
            if (IsConnected == false)
            {
                throw new VEHandlerException("There is no connection between client and server.");
            }

            // Creates a message asking to unload the urls.
            VideoExtractorAPIs.UnloadURLsRequest apiObj = new VideoExtractorAPIs.UnloadURLsRequest(urlIds);
            string json = JsonConvert.SerializeObject(apiObj);
            remoteVideoExtractor?.Send(json);
        }

        /// <summary>
        /// Notifies Video Extractor to take snapshot for preview purpose.
        /// </summary>
        /// <param name="urlIds">It contains url ids to take snapshot.</param>
        public void StartSnapshots(List<int> urlIds)
        {
            Tracer.Write(Tracer.TraceLevel.Informational, "Enter to VEHandler API named StartSnapshots.", "Ralnoren");

            if (IsConnected == false)
            {
                throw new VEHandlerException("There is no connection between client and server.");
            }

            // Creates a message asking to start tajing snapshot.
            VideoExtractorAPIs.StartSnapshotsRequest apiObj = new VideoExtractorAPIs.StartSnapshotsRequest(urlIds);
            string json = JsonConvert.SerializeObject(apiObj);
            remoteVideoExtractor?.Send(json);
        }

        /// <summary>
        /// Notifies Video Extractor to stop snapshot for preview.
        /// </summary>
        /// <param name="urlIds">It contains url ids to take snapshot.</param>
        public void StopSnapshots(List<int> urlIds)
        {
            if (IsConnected == false)
            {
                throw new VEHandlerException("There is no connection between client and server.");
            }

            // Creates a message asking to stop taking snapshots.
            VideoExtractorAPIs.StopSnapshotsRequest apiObj = new VideoExtractorAPIs.StopSnapshotsRequest(urlIds);
            string json = JsonConvert.SerializeObject(apiObj);
            remoteVideoExtractor?.Send(json);
        }

        /// <summary>
        /// Releases all resources used by this VideoExtractor.VEController.VEHandler object.
        /// </summary>
        public void Dispose()
        {
            // Order: client, then server, then chromium. A failure to close chromium is logged,
            // not thrown, so Dispose can run inside VEController's failure paths. wss is set to
            // null, so a second call skips the server.
            if (IsConnected == true)
            {
                remoteVideoExtractor?.Close();
            }

            if (wss != null)
            {
                wss.Dispose();
                wss = null;
            }

            try
            {
                ProcessUtils.CloseChromiumPortable(Config.General.ChromiumPath, "VEH_" + wsPort);
            }
            catch (Exception ex)
            {
                Tracer.Write(Tracer.TraceLevel.Error, "Couldn't close chromium.", ex, "Ralnoren");
            }
        }
        #endregion

        #region events to related with VideoExtractor.js events

        public event ReadyEventHandler Ready;
        public event URLReadyEventHandler UrlReady;
        public event NoVideoObjectEventHandler NoVideoObject;
        public event URLsUpdatedEventHandler UnloadURLsUpdated;
        public event URLsUpdatedEventHandler StartSnapshotsUpdated;
        public event URLsUpdatedEventHandler StopSnapshotsUpdated;
        public event SnapshotReadyEventHandler SnapshotReady;

        #endregion

        #region private methods

        /// <summary>
        /// Handles a message received from Video Extractor.
        /// </summary>
        /// <param name="message">The received message.</param>
        private void OnServerReceive(string message)
        {
            // The message is parsed loosely first, only to read APIName. The matching branch
            // parses it again into the typed object.
            dynamic apiRequest = null;
            try
            {
                apiRequest = JsonConvert.DeserializeObject(message);
            }
            catch (Exception ex)
            {
                Tracer.Write(Tracer.TraceLevel.Error, "Couldn't deserialize retrieved object.", ex, "Ralnoren");
                Tracer.Write(Tracer.TraceLevel.Verbose, "Data received from client: " + message, "Ralnoren");
            }

            if (apiRequest != null)
            {
                // APIName is compared with the VideoExtractorAPIs class names, so renaming one of
                // those classes changes the message names this handler accepts.
                string apiName = apiRequest.APIName;

                try
                {
                    if (apiName == typeof(VideoExtractorAPIs.SetPreferencesResponse).Name)
                    {
                        // The result is unused. Parsing still has to succeed, otherwise the
                        // exception is logged below and Ready is not raised.
                        JsonConvert.DeserializeObject<VideoExtractorAPIs.SetPreferencesResponse>(message);
                        InvokeEvent(Ready);
                    }
                    // URL is ready for processing.
                    else if (apiName == typeof(VideoExtractorAPIs.URLReady).Name)
                    {
                        VideoExtractorAPIs.URLReady apiObj = JsonConvert.DeserializeObject<VideoExtractorAPIs.URLReady>(message);
                        InvokeEvent(UrlReady, apiObj.VideoURL);
                    }
                    else if (apiName == typeof(VideoExtractorAPIs.NoVideoObject).Name)
                    {
                        VideoExtractorAPIs.NoVideoObject apiObj = JsonConvert.DeserializeObject<VideoExtractorAPIs.NoVideoObject>(message);
                        InvokeEvent(NoVideoObject, apiObj.URLId);
                    }
                    else if (apiName == typeof(VideoExtractorAPIs.UnloadURLsResponse).Name)
                    {
                        VideoExtractorAPIs.UnloadURLsResponse apiObj = JsonConvert.DeserializeObject<VideoExtractorAPIs.UnloadURLsResponse>(message);
                        InvokeEvent(UnloadURLsUpdated, apiObj.URLs);
                    }
                    else if (apiName == typeof(VideoExtractorAPIs.StartSnapshotsResponse).Name)
                    {
                        VideoExtractorAPIs.StartSnapshotsResponse apiObj = JsonConvert.DeserializeObject<VideoExtractorAPIs.StartSnapshotsResponse>(message);
                        InvokeEvent(StartSnapshotsUpdated, apiObj.URLs);
                    }
                    else if (apiName == typeof(VideoExtractorAPIs.StopSnapshotsResponse).Name)
                    {
                        VideoExtractorAPIs.StopSnapshotsResponse apiObj = JsonConvert.DeserializeObject<VideoExtractorAPIs.StopSnapshotsResponse>(message);
                        InvokeEvent(StopSnapshotsUpdated, apiObj.URLs);
                    }
                    else if (apiName == typeof(VideoExtractorAPIs.SnapshotReadyRequest).Name)
                    {
                        // Deserialize the request:
                        VideoExtractorAPIs.SnapshotReadyRequest apiObj = JsonConvert.DeserializeObject<VideoExtractorAPIs.SnapshotReadyRequest>(message);

                        // Get the inside bytes from 'data:image/png;base64,<inside bytes>':
                        byte[] snapshotBytes = Convert.FromBase64String(apiObj.SnapshotBinaryData.Split(new[] { ',' }, 2)[1]);

                        // Wraps the image bytes in a stream.
                        MemoryStream strSnapshot = new MemoryStream(snapshotBytes);

                        // Notice SnapshotReady.
                        InvokeEvent(SnapshotReady, apiObj.URLId, strSnapshot);

                        // SnapshotReady is queued before this check, so the snapshot is delivered
                        // even when no reply can be sent.
                        if (IsConnected == false)
                        {
                            throw new VEHandlerException("Trying to send response to SnapshotReady but there's no connection between client and server.");
                        }

                        // Then we respond to the Video Extractor.
                        VideoExtractorAPIs.SnapshotReadyResponse apiObjRes = new VideoExtractorAPIs.SnapshotReadyResponse(apiObj.URLId);
                        string json = JsonConvert.SerializeObject(apiObjRes);
                        // The reply acknowledges the snapshot by its URLId.
                        remoteVideoExtractor?.Send(json);
                    }
                    else
                    {
                        // Unknown API names end in the catch below and are logged.
                        throw new Exception("An API must contains valid api name.");
                    }

                    // We don't want to log SnapshotReady events because there are a lot data received from VE.
                    if (apiName != typeof(VideoExtractorAPIs.SnapshotReadyRequest).Name)
                    {
                        Tracer.Write(Tracer.TraceLevel.Verbose, "Data received from client: " + message, "Ralnoren");
                    }
                    else
                    {
                        Tracer.Write(Tracer.TraceLevel.Verbose, "Data received from client: SnapshotReadyRequest", "Ralnoren");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in a branch is logged here with the raw message, and the
                    // extension gets no reply. Examples are a data URL without a comma, bad
                    // base64, a missing connection or a bad message shape.
                    Tracer.Write(Tracer.TraceLevel.Error, "Couldn't deserialize retrieved object.", ex, "Ralnoren");
                    Tracer.Write(Tracer.TraceLevel.Verbose, "Data received from client: " + message, "Ralnoren");
                }
            }
        }

        /// <summary>
        /// Sets Video Extractor preferences.
        /// </summary>
        private void SetPreferences()
        {
            VideoExtractorAPIs.SetPreferencesRequest apiObj = new VideoExtractorAPIs.SetPreferencesRequest();

            // Snapshots config
            apiObj.SnapshotsSettings = new SnapshotsSettings();
            apiObj.SnapshotsSettings.Format = Config.General.SnapshotFormat.ToString();
            // DelayBetweenSnapshots (100 in the test ini) is sent as FrameRate unchanged.
            // MaxHeight and MaxWidth are sent as 0.
            apiObj.SnapshotsSettings.FrameRate = Config.VideoExtractorHandler.DelayBetweenSnapshots;
            apiObj.SnapshotsSettings.MaxHeight = 0;
            apiObj.SnapshotsSettings.MaxWidth = 0;

            string json = JsonConvert.SerializeObject(apiObj);
            remoteVideoExtractor?.Send(json);
        }

        /// <summary>
        /// Invokes a Ready event.
        /// </summary>
        /// <param name="ev">The event to invoke.</param>
        private void InvokeEvent(ReadyEventHandler ev)
        {
            // Each event runs on a thread-pool thread so the Fleck message thread isn't held by
            // subscribers, and their exceptions are logged here. Because of this, events from
            // consecutive messages can be handled out of order or at the same time.
            if (ev != null)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        ev(this);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Write(Tracer.TraceLevel.Error, "Could not run ReadyEventHandler event.", ex, "Ralnoren");
                    }
                });
            }
        }

        /// <summary>
        /// Invokes a URLReadyEventHandler event.
        /// </summary>
        /// <param name="ev">The event to invoke.</param>
        /// <param name="e">The URLReadyEventHandler event arguments.</param>
        private void InvokeEvent(URLReadyEventHandler ev, VideoObject e)
        {
            if (ev != null)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        ev(this, e);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Write(Tracer.TraceLevel.Error, "Could not run URLReadyEventHandler event.", ex, "Ralnoren");
                    }
                });
            }
        }

        /// <summary>
        /// Invokes a NoVideoObject event.
        /// </summary>
        /// <param name="ev">The event to invoke.</param>
        /// <param name="e">The NoVideoObjectEventHandler event arguments.</param>
        private void InvokeEvent(NoVideoObjectEventHandler ev, int e)
        {
            if (ev != null)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        ev(this, e);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Write(Tracer.TraceLevel.Error, "Could not run URLReadyEventHandler event.", ex, "Ralnoren");
                    }
                });
            }
        }

        /// <summary>
        /// Invokes a URLsUpdated event.
        /// </summary>
        /// <param name="ev">The event to invoke.</param>
        /// <param name="e">The URLsUpdatedEventHandler event arguments.</param>
        private void InvokeEvent(URLsUpdatedEventHandler ev, List<URLStatus> e)
        {
            if (ev != null)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        ev(this, e);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Write(Tracer.TraceLevel.Error, "Could not run URLReadyEventHandler event.", ex, "Ralnoren");
                    }
                });
            }
        }

        /// <summary>
        /// Invokes a SnapshotReady event.
        /// </summary>
        /// <param name="ev">The event to invoke.</param>
        /// <param name="urlId">The url id</param>
        /// <param name="e">The image data</param>
        private void InvokeEvent(SnapshotReadyEventHandler ev, int urlId, MemoryStream e)
        {
            // The stream passes to the subscriber; VEController copies and disposes it.
            if (ev != null)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        ev(this, urlId, e);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Write(Tracer.TraceLevel.Error, "Could not run URLReadyEventHandler event.", ex, "Ralnoren");
                    }
                });
            }
        }

        /// <summary>
        /// Starts chromium-portable process with specific VideoExtractor extension.
        /// </summary>
        private void StartChromium()
        {
            // Gets the chromium application path.
            string chromiumAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";

            // Builds the chromium arguments, including the websocket port to connect to.
            StringBuilder sbWsURL = new StringBuilder();
            sbWsURL.Append("--disable-web-security ");
            sbWsURL.Append("--disable-gpu ");
            // The extension folder is resolved against the assembly's folder. The quotes keep a
            // path with spaces as one argument.
            sbWsURL.Append("--load-extension=\"").Append(chromiumAppPath + Config.VideoExtractorHandler.VideoExtractorExPath).Append("\" ");
            sbWsURL.Append("0.0.0.0?wsPort=").Append(wsPort);

            // Opens chromium process with video extractor extension.
            ProcessUtils.OpenChromiumPortable(Config.General.ChromiumPath, "VEH_" + wsPort, sbWsURL.ToString());
        }

        /// <summary>
        /// Gets free tcp port.
        /// </summary>
        /// <returns>free tcp port</returns>
        private int GetFreePort()
        {
            // Builds TcpListener and starts the connection.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 asks the OS for any free loopback port. It is read back and then released.
            listener.Start();

            // Gets free port and stops the listener.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Retrieves free tcp port.
            return port;
        }

        /// <summary>
        /// Checks whether it has Video Extractor web socket connection.
        /// </summary>
        /// <returns>IsConnected</returns>
        private bool IsConnected
        {
            get
            {
                // Dispose sets wss to null, so a disposed handler is never connected, even while
                // remoteVideoExtractor is still set.
                return remoteVideoExtractor != null && wss != null;
            }
        }
        #endregion
    }

    #endregion

    #region VEHandlerException Class

    /// <summary>
    /// Represents errors raised by the Video Extractor handler.
    /// </summary>
    public class VEHandlerException : Exception
    {
        #region public methods

        /// <summary>
        /// Initializes a new instance of the Exception class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public VEHandlerException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the Exception class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="ex">The exception that is the cause of the current exception. 
        /// If the innerException parameter is not a null reference, the current exception 
        /// is raised in a catch block that handles the inner exception.</param>
        public VEHandlerException(string message, Exception ex) : base(message, ex)
        {
        }

        #endregion
    }

    #endregion

    #region Event Handlers Definitions

    /// <summary>
    /// Represents the method that will handle Ready events.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    public delegate void ReadyEventHandler(VEHandler sender);

    /// <summary>
    /// Represents the method that will handle URLReady events.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The URLReady event arguments.</param>
    public delegate void URLReadyEventHandler(VEHandler sender, VideoObject e);

    /// <summary>
    /// Represents the method that will handle NoVideoObject events.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="urlId">The NoVideoObject event arguments.</param>
    public delegate void NoVideoObjectEventHandler(VEHandler sender, int urlId);

    /// <summary>
    /// Represents the method that will handle UnloadURLsResponse, StartSnapshotsResponse, StopSnapshots events.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The URLsUpdatedEventHandler arguments.</param>
    public delegate void URLsUpdatedEventHandler(VEHandler sender, List<URLStatus> e);

    /// <summary>
    /// Represents the method that will handle SnapshotReady events.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="urlId">The url id.</param>
    /// <param name="e">The image data.</param>
    public delegate void SnapshotReadyEventHandler(VEHandler sender, int urlId, MemoryStream e);

    #endregion
}
