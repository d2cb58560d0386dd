// Stand-in for chromium-portable with the Video Extractor extension loaded: not a browser.
// It connects to the VEHandler's WebSocket (port from "0.0.0.0?wsPort=N"), speaks VideoExtractorAPIs,
// reads each page for a <video> element and sends blank snapshots of the video's size.
// It logs its start and each page it loads to chrome_debug.log in its --user-data-dir, writes nothing to stdout,
// and exits when the socket closes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace ChromiumPortable
{
    public static class Program
    {
        private static readonly ClientWebSocket socket = new ClientWebSocket();
        private static readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        private static readonly object sync = new object();
        private static Dictionary<string, object> settings = new Dictionary<string, object> { { "Format", "PNG" }, { "FrameRate", 1000 } };
        private static readonly Dictionary<int, Video> loaded = new Dictionary<int, Video>();
        private static readonly Dictionary<int, Timer> snapshotting = new Dictionary<int, Timer>();
        private static string logFile;

        public static void Main(string[] args)
        {
            var userDataDir = args.Where(a => a.StartsWith("--user-data-dir=")).Select(a => a.Substring("--user-data-dir=".Length)).FirstOrDefault();
            if (userDataDir != null)
            {
                logFile = Path.Combine(Directory.CreateDirectory(userDataDir).FullName, "chrome_debug.log");
            }
            Log("Started with: " + string.Join(" ", args));

            var port = Regex.Match(string.Join(" ", args), @"wsPort=(\d+)").Groups[1].Value;
            socket.ConnectAsync(new Uri("ws://127.0.0.1:" + port), CancellationToken.None).Wait();
            var buffer = new byte[64 * 1024];
            try
            {
                while (true)
                {
                    var message = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                        message.Write(buffer, 0, result.Count);
                    }
                    while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Wait();
                        return;
                    }
                    lock (sync)
                    {
                        OnMessage(Encoding.UTF8.GetString(message.ToArray()));
                    }
                }
            }
            catch (AggregateException)
            {
                // The socket was closed without a close message.
            }
        }

        private static void OnMessage(string message)
        {
            var request = (Dictionary<string, object>)json.DeserializeObject(message);
            var urlIds = request.ContainsKey("URLIds") ? ((object[])request["URLIds"]).Cast<int>().ToList() : null;
            switch ((string)request["APIName"])
            {
                case "SetPreferencesRequest":
                    settings = (Dictionary<string, object>)request["SnapshotsSettings"];
                    Send(new { APIName = "SetPreferencesResponse", SnapshotsSettings = settings });
                    break;
                case "LoadURLs":
                    foreach (Dictionary<string, object> url in (object[])request["URLs"])
                    {
                        LoadURL((int)url["URLId"], (string)url["URL"]);
                    }
                    break;
                case "StartSnapshotsRequest":
                    Send(new { APIName = "StartSnapshotsResponse", URLs = urlIds.Select(id => Status(id, HasVideo(id), "URL is not loaded or has no video.")) });
                    foreach (var id in urlIds.Where(id => HasVideo(id) && !snapshotting.ContainsKey(id)))
                    {
                        snapshotting[id] = new Timer(SendSnapshot, loaded[id], 0, (int)settings["FrameRate"]);
                    }
                    break;
                case "StopSnapshotsRequest":
                    Send(new { APIName = "StopSnapshotsResponse", URLs = urlIds.Select(id => Status(id, snapshotting.ContainsKey(id), "URL is not snapshotting.")) });
                    foreach (var id in urlIds.Where(snapshotting.ContainsKey))
                    {
                        snapshotting[id].Dispose();
                        snapshotting.Remove(id);
                    }
                    break;
                case "UnloadURLsRequest":
                    Send(new { APIName = "UnloadURLsResponse", URLs = urlIds.Select(id => Status(id, loaded.Remove(id), "URL is not loaded.")) });
                    break;
            }
        }

        private static void LoadURL(int urlId, string url)
        {
            Log("Loading " + url);
            string page;
            try
            {
                using (var client = new WebClient())
                {
                    page = client.DownloadString(new Uri(Path.IsPathRooted(url) ? Path.GetFullPath(url) : url));
                }
            }
            catch (Exception)
            {
                Send(new { APIName = "NoVideoObject", URLId = urlId });
                return;
            }

            // The page is searched as raw HTML text for its first video tag and nothing more:
            // unlike Chromium, this stub runs no scripts and builds no layout, so a video that a
            // script adds is never found. The size comes only from digits in the width and height
            // attributes, falling back to 300 by 150, whereas Chromium also applies CSS and the
            // media's own dimensions.
            var element = Regex.Match(page, @"<video\b[^>]*>", RegexOptions.IgnoreCase);
            var video = element.Success ? new Video { URLId = urlId, Width = Attribute(element.Value, "width", 300), Height = Attribute(element.Value, "height", 150) } : null;
            loaded[urlId] = video;
            if (video != null)
            {
                Send(new { APIName = "URLReady", VideoURL = new { URLId = urlId, VideoSize = new { video.Width, video.Height }, VideoPosition = new { Top = 0, Left = 0 } } });
            }
            else
            {
                Send(new { APIName = "NoVideoObject", URLId = urlId });
            }
        }

        private static void Log(string line)
        {
            if (logFile != null)
            {
                File.AppendAllText(logFile, line + Environment.NewLine);
            }
        }

        private static bool HasVideo(int urlId)
        {
            return loaded.TryGetValue(urlId, out var video) && video != null;
        }

        private static int Attribute(string element, string name, int defaultValue)
        {
            var value = Regex.Match(element, name + @"\s*=\s*[""']?(\d+)", RegexOptions.IgnoreCase);
            return value.Success ? int.Parse(value.Groups[1].Value) : defaultValue;
        }

        private static object Status(int urlId, bool ok, string errorMessage)
        {
            return new { URLId = urlId, ErrorCode = ok ? 0 : 1, ErrorMessage = ok ? null : errorMessage };
        }

        private static void SendSnapshot(object state)
        {
            var video = (Video)state;
            var jpeg = (string)settings["Format"] == "JPEG";
            using (var image = new Bitmap(video.Width, video.Height))
            using (var stream = new MemoryStream())
            {
                image.Save(stream, jpeg ? ImageFormat.Jpeg : ImageFormat.Png);
                lock (sync)
                {
                    if (snapshotting.ContainsKey(video.URLId))
                    {
                        Send(new { APIName = "SnapshotReadyRequest", video.URLId, SnapshotBinaryData = "data:image/" + (jpeg ? "jpeg" : "png") + ";base64," + Convert.ToBase64String(stream.ToArray()) });
                    }
                }
            }
        }

        private static void Send(object apiObj)
        {
            var bytes = Encoding.UTF8.GetBytes(json.Serialize(apiObj));
            socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }

        private class Video
        {
            public int URLId, Width, Height;
        }
    }
}
