/*
 * Connects a desktop host window to two helper processes, a background service and an overlay
 * window, and keeps the supported-game list and a list of saved YouTube and Twitch streams. The
 * constructor installs an assembly resolver for embedded DLLs, finds the folder holding
 * Supports.xml and creates the two stream clients. OnInitialized must run once the main window has
 * a handle, so that service notifications reach WndProc. Stream entries are mirrored in the
 * registry, with an Index value that keeps their order across runs. Commands go to the service
 * over a named pipe as plain UTF-8 text such as "stop" or "name=value".
 */
using InGameCommonLibrary;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Threading;

using TwitchClientLibrary.Interfaces;
using TwitchClientLibrary.Model;

using Google.Apis.YouTube.v3.Data;

namespace InGameHostLibrary
{
    /// <summary>
    /// Not thread-safe: the observable collections and process fields are changed both by UI calls
    /// and by the thread-pool wait in WaitInGameProcessStartupAsync, so callers must keep
    /// collection changes on one thread.
    /// </summary>
    public class InGameHostViewModel
    {
        /// <summary>
        /// Rebuilt from Supports.xml by LoadSupportedGameCollection, with at most one game per id.
        /// </summary>
        private ObservableCollection<SupportedGame> supportedGameCollection = new ObservableCollection<SupportedGame>();
        /// <summary>
        /// Newest entry first; position 0 holds the highest registry Index, as written by
        /// AddLiveStream and restored by LoadLiveStreamCollectionFromUserSaved.
        /// </summary>
        private ObservableCollection<LiveStream> liveStreamCollection = new ObservableCollection<LiveStream>();
        /// <summary>
        /// Names of assemblies already loaded from embedded resources by the resolver, so each is
        /// loaded at most once.
        /// </summary>
        private List<string> loadedAssemblyName = new List<string>();

        #region EventHandler for service notify
        /// <summary>
        /// Raised from WndProc with the notification value boxed as the sender and null event args;
        /// the four handlers differ only by the event id they answer to.
        /// </summary>
        public EventHandler OnOverlayVolumeChangedFromService;
        public EventHandler OnOverlayVisibleChangedFromService;
        public EventHandler OnAppUpdateStateChangedFromService;
        public EventHandler OnEnvironmentNotifyFromService;
        #endregion

        public ObservableCollection<SupportedGame> SupportedGameCollection { get { return supportedGameCollection; } }
        public ObservableCollection<LiveStream> LiveStreamCollection { get { return liveStreamCollection; } }
        /// <summary>
        /// Folder of the executing assembly, with its file URI prefix removed.
        /// </summary>
        public string CurrentDirectory;
        /// <summary>
        /// Folder of the first Supports.xml found under CurrentDirectory; both helper executables
        /// are started from here.
        /// </summary>
        public string InGameDirectory;
        private YoutubeVideoClient youtubeClient;
        private ITwitchStaticClient twitchClient;

        private string serviceName = "InGameService";
        private string overlayWindowName = "InGameOverlayWindow";
        private Process serviceProc;
        private Process overlayWindowProc;
        /// <summary>
        /// Last overlay window handle read from the registry value Settings\OverlayWnd; it stays
        /// zero until an overlay handle has been read.
        /// </summary>
        private IntPtr overlayWindowHandle = IntPtr.Zero;

        #region Settings
        /// <summary>
        /// Copied from or written to the registry by LoadInGameSettings; when a value is missing,
        /// the initial field value is stored as the default, so OverlayAlpha and OverlayVolume
        /// start at 100 and the others at 0.
        /// </summary>
        public int ServiceEnabled;
        public int OverlayEnabled;
        public int OverlayAlpha = 100;
        public int OverlaySize;
        public int OverlayVolume = 100;
        public int OverlayLocId;
        #endregion

        /// <summary>Prepare initialization(Resource, clients, and getting in-game path)</summary>
        public InGameHostViewModel()
        {
            #region Declare to use Dll in resource folder
            var currentAssembly = Assembly.GetExecutingAssembly();

            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler((sender, e) =>
            {
                // AssemblyName strips the version, culture and key parts, leaving only the simple
                // name.
                string resourceName = new AssemblyName(e.Name).Name;
                string path = currentAssembly.GetName().Name + ".Resources." + resourceName + ".dll";

                using (System.IO.Stream stream = currentAssembly.GetManifestResourceStream(path))
                {
                    // Each embedded assembly is loaded from the resources only the first time its
                    // name is requested. Later requests for the same name, or names with no
                    // embedded resource, get the assembly already loaded under that name, or null
                    // when there is none. Loading by name here would raise this event again.
                    if (stream != null && loadedAssemblyName.Where((l) =>
                    {
                        return l.Equals(resourceName);
                    }).Count() == 0)
                    {
                        loadedAssemblyName.Add(resourceName);

                        // The whole embedded stream is read into memory so the assembly can be
                        // loaded from bytes and not from a file path.
                        byte[] assemblyData = new byte[stream.Length];
                        stream.Read(assemblyData, 0, assemblyData.Length);
                        return Assembly.Load(assemblyData);
                    }
                    else
                    {
                        return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault((a) => a.GetName().Name.Equals(resourceName));
                    }
                }
            });
            #endregion

            CurrentDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase).Replace(@"file:\", "");

            // The search covers every subfolder, and the first hit wins, so a second Supports.xml
            // deeper in the tree is ignored.
            string[] supportFiles = System.IO.Directory.GetFiles(CurrentDirectory, "Supports.xml", SearchOption.AllDirectories);
            if (supportFiles != null && supportFiles.Length > 0)
            {
                InGameDirectory = System.IO.Path.GetDirectoryName(supportFiles[0]);
            }
            else
            {
                // Without Supports.xml there is no InGameDirectory, and neither helper can be
                // started, so construction fails here.
                throw new FileNotFoundException("Fatal error! Can not found important file!");
            }

            twitchClient = new TwitchApi().GetClient();
            youtubeClient = new YoutubeVideoClient();
        }

        /// <summary>External event hook</summary>
        /// <param name="visual">Main window</param>
        public void OnInitialized(System.Windows.Media.Visual visual)
        {
            // A null argument throws, whereas a visual that has no window source yet returns
            // quietly below without hooking anything.
            if (visual == null)
            {
                throw new ArgumentException("Parameter must be Visual likes FrameworkElement.");
            }

            var source = System.Windows.PresentationSource.FromVisual(visual) as System.Windows.Interop.HwndSource;

            if (source == null)
            {
                return;
            }

            // After this hook is added, every message sent to the main window also passes through
            // WndProc.
            source.AddHook(WndProc);
            // The main window handle is published in the registry under Settings\HostWnd;
            // OnClosing sets it back to 0.
            Reg.SetRegKey("Settings", "HostWnd", source.Handle.ToInt32());
        }
        /// <summary>
        /// Reads notifications posted to the main window under message number 32785: wParam carries
        /// an event id and lParam a value. Ids 3, 7, 8 and 9 each map to one event, and any other
        /// id is ignored. handled is never set, and the result is always zero, so WPF still
        /// processes every message.
        /// </summary>
        private IntPtr WndProc(System.IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam, ref bool handled)
        {
            if (msg == 32785)
            {
                // Casting the IntPtr to int throws OverflowException in a 64-bit process if a
                // value does not fit in 32 bits.
                int eventId = (int)wParam;
                int eventValue = (int)lParam;

                if (eventId == 3 && OnOverlayVolumeChangedFromService != null)
                {
                    OnOverlayVolumeChangedFromService(eventValue, null);
                }
                else if (eventId == 7 && OnOverlayVisibleChangedFromService != null)
                {
                    OnOverlayVisibleChangedFromService(eventValue, null);
                }
                else if (eventId == 8)
                {
                    // For id 8 with value 16, the supported-game list is reloaded before listeners
                    // are told, so handlers already see the new list.
                    if (eventValue == 16)
                    {
                        LoadSupportedGameCollection();
                    }

                    if (OnAppUpdateStateChangedFromService != null)
                    {
                        OnAppUpdateStateChangedFromService(eventValue, null);
                    }
                }
                else if (eventId == 9 && OnEnvironmentNotifyFromService != null)
                {
                    OnEnvironmentNotifyFromService(eventValue, null);
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Looks the processes up again instead of trusting cached fields, because either one may
        /// have exited or been started by someone else.
        /// </summary>
        public void OnClosing()
        {
            overlayWindowProc = getProcessInstance(overlayWindowName);
            serviceProc = getProcessInstance(serviceName);

            if (serviceProc != null)
            {
                // Waits at most 500 ms for the pipe write; the timeout result is ignored, so
                // closing goes on even if the service does not respond.
                sendServicePipeMessageAsync("shutdown").Wait(500);
            }

            int hwnd = 0;
            // The overlay is only messaged when its process is running and its window handle is in
            // the registry; PostMessage does not wait for the overlay to act.
            if (overlayWindowProc != null && Reg.GetRegKey("Settings", "OverlayWnd", out hwnd))
            {
                overlayWindowHandle = new IntPtr(hwnd);
                Native.PostMessage(overlayWindowHandle, 32784u, new IntPtr(255), new IntPtr(0));
            }

            Reg.SetRegKey("Settings", "HostWnd", 0);
        }

        /// <summary>
        /// Returns true or throws: any failure, such as a missing file, element or attribute, is
        /// logged and wrapped in a FileLoadException, and the collection may be left partly filled.
        /// </summary>
        public bool LoadSupportedGameCollection()
        {
            try
            {
                if (!File.Exists(InGameDirectory + "\\Supports.xml"))
                {
                    throw new FileNotFoundException("Fatal error! Can not found important file!");
                }

                // Clearing first makes this a full reload; WndProc relies on that when the service
                // reports a change.
                supportedGameCollection.Clear();

                System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
                xml.Load(InGameDirectory + "\\Supports.xml");

                System.Xml.XmlElement supportedGameListElement = xml.GetElementsByTagName("SupportedGameList")[0] as System.Xml.XmlElement;
                foreach (System.Xml.XmlNode node in supportedGameListElement.GetElementsByTagName("SupportedGame"))
                {
                    string id = node.Attributes["id"].Value;
                    string iconPath = node.Attributes["iconpath"].Value;
                    System.Xml.XmlElement element = node as System.Xml.XmlElement;

                    List<string> fileName = new List<string>();
                    // Every attribute on the first FileName element is taken as one executable
                    // name, whatever the attribute's own name.
                    foreach (System.Xml.XmlAttribute att in element.GetElementsByTagName("FileName")[0].Attributes)
                    {
                        fileName.Add(att.Value);
                    }

                    string displayName = element.GetElementsByTagName("DisplayName")[0].InnerText;
                    string windowTitle = "";
                    
                    // Two-letter code of the current culture, for example "en", matched against
                    // each SupportConditions language attribute.
                    string cultureName = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;

                    System.Xml.XmlNodeList supportConditionNodes = element.GetElementsByTagName("SupportConditions");
                    string supportCondition = "";

                    // Picks the localized text: a node whose language equals the culture wins and
                    // ends the loop, while untagged or "default" nodes are taken but the loop goes
                    // on. With culture "ko", nodes [default "A", ko "B"] give "B", and [default
                    // "A", default "C"] give "C".
                    foreach (System.Xml.XmlNode child in supportConditionNodes)
                    {
                        if (child.Attributes.Count > 0 && child.Attributes["language"].Value.Equals(cultureName))
                        {
                            supportCondition = child.InnerText;
                            break;
                        }
                        else if (child.Attributes.Count == 0 || child.Attributes["language"].Value.Equals("default"))
                        {
                            supportCondition = child.InnerText;
                            continue;
                        }
                    }

                    SupportedGame game = new SupportedGame(id, displayName, windowTitle);
                    game.Icon = new Uri(InGameDirectory + "\\" + iconPath);
                    game.FileName = fileName;
                    game.SupportCondition = supportCondition;

                    var sameIdGames = supportedGameCollection.Where((g) =>
                    {
                        return g.Id.Equals(id);
                    });

                    // Only the first game with a given id is kept; later entries with the same id
                    // are dropped.
                    if (sameIdGames.Count() == 0)
                    {
                        supportedGameCollection.Add(game);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                InGameCommonLibrary.Log.LogMessage("Supports.xml parsing error! " + ex.Message + "\n\r" + ex.StackTrace);
                throw new FileLoadException("Fatal error! Supported game list reading failed!", ex);
            }
        }

        /// <summary>Load service setting from registry</summary>
        public bool LoadInGameSettings()
        {
            // Only a missing ServiceEnabled value makes the result false; missing overlay values
            // are filled in silently.
            bool result = true;

            int temp;
            // ServiceEnabled is stored under Settings, whereas the overlay values below are stored
            // under InGameService.
            if (Reg.GetRegKey("Settings", "ServiceEnabled", out temp))
            {
                ServiceEnabled = temp;
            }
            else
            {
                Reg.SetRegKey("Settings", "ServiceEnabled", ServiceEnabled);
                result = false;
            }

            if (Reg.GetRegKey("InGameService", "OverlayEnabled", out temp))
            {
                OverlayEnabled = temp;
            }
            else
            {
                Reg.SetRegKey("InGameService", "OverlayEnabled", OverlayEnabled);
            }

            if (Reg.GetRegKey("InGameService", "OverlayAlpha", out temp))
            {
                OverlayAlpha = temp;
            }
            else
            {
                Reg.SetRegKey("InGameService", "OverlayAlpha", OverlayAlpha);
            }

            if (Reg.GetRegKey("InGameService", "OverlayLocId", out temp))
            {
                OverlayLocId = temp;
            }
            else
            {
                Reg.SetRegKey("InGameService", "OverlayLocId", OverlayLocId);
            }

            if (Reg.GetRegKey("InGameService", "OverlayVolume", out temp))
            {
                OverlayVolume = temp;
            }
            else
            {
                Reg.SetRegKey("InGameService", "OverlayVolume", OverlayVolume);
            }

            if (Reg.GetRegKey("InGameService", "OverlaySize", out temp))
            {
                OverlaySize = temp;
            }
            else
            {
                Reg.SetRegKey("InGameService", "OverlaySize", OverlaySize);
            }

            return result;
        }

        /// <summary>Look for supported game in currently running processes</summary>
        /// <param name="gameName">Name of supported game(if exist)</param>
        /// <returns></returns>
        public bool IsSupportedGameExists(out string gameName)
        {
            gameName = null;
            bool isFound = false;

            // Each executable name loses its extension before the process lookup, so "game.exe" is
            // looked up as "game". The inner break only leaves that game's name list, so when
            // several supported games are running, gameName holds the last one in collection
            // order.
            foreach (var game in supportedGameCollection)
            {
                foreach (string processName in game.FileName)
                {
                    if (getProcessInstance(Path.GetFileNameWithoutExtension(processName)) != null)
                    {
                        gameName = game.DisplayName;
                        isFound = true;
                        break;
                    }
                }
            }

            return isFound;
        }

        /// <summary>Find process by process name(exclude process extension)</summary>
        /// <param name="proc_name">Process name to find</param>
        /// <returns>If process not found return null</returns>
        private Process getProcessInstance(string proc_name)
        {
            var processes = Process.GetProcessesByName(proc_name);

            foreach (var proc in processes)
            {
                return proc;
            }

            return null;
        }

        /// <summary>Parse parameter into VideoId</summary>
        /// <param name="url">Url string</param>
        /// <param name="videoId">Parsing out VideoId</param>
        /// <param name="platform">Parsing platform</param>
        /// <returns></returns>
        private bool getVideoIdFromUrl(string url, out string videoId, out string platform)
        {
            videoId = "";

            // Accepts youtu.be links and youtube.com embed, v and watch?v= links, with an id of 10
            // to 12 word characters or hyphens; "youtu.be/abcdefghijk" gives "abcdefghijk".
            string youtubeStr = @"^(?:https?\:\/\/)?(?:www\.|gaming\.)?(?:youtu\.be\/|youtube\.com\/(?:embed\/|v\/|watch\?v\=))([\w-]{10,12})(?:$|\&|\?\#)*";
            Match youtubeMatch = Regex.Match(url, youtubeStr);

            // A pattern with one capture group always reports two groups, even when it does not
            // match, so the empty-value check below is what decides success.
            if (youtubeMatch.Groups.Count == 2)
            {
                videoId = youtubeMatch.Groups[1].Value;
            }

            if (videoId.Length > 0)
            {
                platform = "Youtube";
                return true;
            }


            string twitchVideoStr = @"^(?:https?\:\/\/)?(?:www\.)?(?:twitch\.tv\/(?:[\w-]{1,25}\/v\/))([\d-]{1,25})";
            string twitchLiveStr = @"^(?:https?\:\/\/)?(?:www\.)?(?:twitch\.tv\/)([\w-]{1,25})";

            Match twitchMatch = Regex.Match(url, twitchVideoStr);

            if (twitchMatch.Groups.Count == 2)
            {
                videoId = twitchMatch.Groups[1].Value;
            }

            if (videoId.Length > 0)
            {
                platform = "TwitchVideo";
                return true;
            }

            twitchMatch = Regex.Match(url, twitchLiveStr);

            if (twitchMatch.Groups.Count == 2)
            {
                videoId = twitchMatch.Groups[1].Value;
            }

            if (videoId.Length > 0)
            {
                platform = "TwitchLive";
                return true;
            }

            platform = "";
            return false;
        }

        /// <summary>Get instance of live stream from URL</summary>
        /// <param name="url">Streaming URL</param>
        /// <returns>Instance of live stream. If it is not valid URL, retuen null</returns>
        private async Task<LiveStream> createLiveStreamFromUrl(string url)
        {
            string videoId = "";
            string platform = "";

            if (getVideoIdFromUrl(url, out videoId, out platform))
            {
                if (platform.Equals("Youtube"))
                {
                    List<Video> result = await youtubeClient.GetVideoById(videoId);

                    if (result != null && result.Count > 0)
                    {
                        Video video = result[0];

                        // Uses the medium thumbnail, and falls back to the default size when the
                        // medium URL is blank.
                        string thumbnail = string.IsNullOrWhiteSpace(video.Snippet.Thumbnails.Medium.Url) ? video.Snippet.Thumbnails.Default__.Url : video.Snippet.Thumbnails.Medium.Url;
                        return LiveStream.CreateLiveStream(video.Id, video.Snippet.Title, video.Snippet.ChannelTitle, thumbnail, video.Snippet.ChannelId, "Youtube", "Video", url);
                    }
                }

                if (platform.Equals("TwitchLive"))
                {
                    // The Twitch client is synchronous, so this call blocks the calling thread
                    // until the API answers.
                    StreamResult item = twitchClient.GetStream(videoId);

                    if(null != item)
                    {
                        TwitchClientLibrary.Model.Stream live = item.Stream;
                        Dictionary<string, object> links = item.Links;

                        if (null != live)
                        {
                            // A live channel uses its channel name as id and its medium preview
                            // image as the thumbnail, and is marked "Live".
                            return LiveStream.CreateLiveStream(live.Channel.Name, live.Channel.Status, live.Channel.DisplayName, ((Dictionary<string, object>)live.Preview)["medium"].ToString(), live.Channel.Name, "Twitch", "Live", url);
                        }
                        else if (null != links)
                        {
                            // When no stream is running but the response has links, the channel
                            // itself is fetched and stored as "Offline", with its banner as the
                            // thumbnail.
                            Channel channel = twitchClient.GetChannel(videoId);

                            if (null != channel && null != channel.Name)
                            {
                                return LiveStream.CreateLiveStream(channel.Name, channel.Status, channel.DisplayName, channel.Banner, channel.Name, "Twitch", "Offline", url);
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>Search the LiveStream item</summary>
        /// <param name="id">LiveStream Id</param>
        /// <returns></returns>
        public LiveStream GetLiveStream(string id)
        {
            var temp = liveStreamCollection.Where((v) =>
            {
                return v.Id.Equals(id);
            });

            // Returns an item only when exactly one entry has the id; no match and duplicate ids
            // both give null.
            if (temp.Count() == 1)
            {
                return temp.First();
            }
            else
            {
                return null;
            }
        }

        /// <summary>Remove the LiveStream item</summary>
        /// <param name="id">LiveStream Id</param>
        public void RemoveLiveStream(string id)
        {
            // DeleteSubKeyTree throws ArgumentException if this subkey does not exist, so the id
            // must have been saved before; in that case the collection is left unchanged.
            Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\PELRAVEL\\DXHook\\VideoList\\" + id);

            var temp = liveStreamCollection.Where((v) =>
            {
                return v.Id.Equals(id);
            });

            if (temp.Count() == 1)
            {
                liveStreamCollection.Remove(temp.First());
            }

            // Renumbers the rest so the last item gets Index 0 and the first gets Count-1. From
            // [C,B,A] with A=0, B=1, C=2, removing B leaves [C,A], and A gets 0 and C gets 1.
            int idx = 0;
            for (int i = liveStreamCollection.Count - 1; i >= 0; i--)
            {
                Reg.SetRegKey(@"VideoList\" + liveStreamCollection[i].Id, "Index", idx++);
            }
        }

        /// <summary>Create and add the LiveStream item</summary>
        /// <param name="url">Streaming URL</param>
        /// <returns>If return value is MinusError, it is invalid URL. Other value is the LiveStream item index.</returns>
        public async Task<int> AddLiveStreamFromUrlAsync(string url)
        {
            var liveStream = await createLiveStreamFromUrl(url);

            // An unparsable URL, or one the platform lookup cannot resolve, is reported by an
            // exception and not by a return value.
            if (liveStream == null)
            {
                throw new ArgumentException("Url is invalid!");
            }

            var temp = liveStreamCollection.Where((v) =>
            {
                return v.Id.Equals(liveStream.Id);
            });

            // An id already in the list returns its current position and adds nothing.
            if (temp.Count() > 0)
            {
                return liveStreamCollection.IndexOf(temp.First());
            }

            // A new item always yields -1 from AddLiveStream, so callers cannot tell its position
            // from the result.
            return AddLiveStream(liveStream);
        }

        /// <summary>Add the LiveStream item</summary>
        /// <param name="liveStream">Live stream item</param>
        /// <returns>The LiveStream item index</returns>
        public int AddLiveStream(LiveStream liveStream)
        {
            var temp = liveStreamCollection.Where((v) =>
            {
                return v.Id.Equals(liveStream.Id);
            });

            if (temp.Count() > 0)
            {
                return liveStreamCollection.IndexOf(temp.First());
            }

            // The new item's Index is the old count, which is the highest value yet; because it is
            // also inserted at position 0, the collection's front always holds the highest Index.
            Reg.SetRegKey(@"VideoList\" + liveStream.Id, "Index", liveStreamCollection.Count);
            Reg.SetRegKey(@"VideoList\" + liveStream.Id, "Title", liveStream.Title);
            Reg.SetRegKey(@"VideoList\" + liveStream.Id, "Owner", liveStream.Owner);
            Reg.SetRegKey(@"VideoList\" + liveStream.Id, "Url", liveStream.Url);
            Reg.SetRegKey(@"VideoList\" + liveStream.Id, "Thumbnail", liveStream.Thumbnail);
            Reg.SetRegKey(@"VideoList\" + liveStream.Id, "Channel", liveStream.Channel);
            Reg.SetRegKey(@"VideoList\" + liveStream.Id, "Service", liveStream.Service);
            Reg.SetRegKey(@"VideoList\" + liveStream.Id, "VideoType", liveStream.VideoType);

            // Both branches put the new item at position 0; on an empty collection, Add and
            // Insert(0) have the same effect.
            if (liveStreamCollection.Count == 0)
            {
                liveStreamCollection.Add(liveStream);
            }
            else
            {
                liveStreamCollection.Insert(0, liveStream);
            }

            return -1;
        }

        /// <summary>Load LiveStream(Default.xml) item</summary>
        public int LoadLiveStreamCollectionFromDefault(string fileName = null)
        {
            try
            {
                // A blank or missing file name falls back to Default.xml. A relative name is
                // resolved against CurrentDirectory.
                if(string.IsNullOrWhiteSpace(fileName) || !File.Exists(System.IO.Path.Combine(CurrentDirectory, fileName)))
                {
                    fileName = "Default.xml";
                }

                System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
                xml.Load(System.IO.Path.Combine(CurrentDirectory, fileName));

                System.Xml.XmlElement defaultVideoListElement = xml.GetElementsByTagName("DefaultVideoList")[0] as System.Xml.XmlElement;
                foreach (System.Xml.XmlNode node in defaultVideoListElement.GetElementsByTagName("DefaultVideo"))
                {
                    string id = node.Attributes["id"].Value;
                    System.Xml.XmlElement element = node as System.Xml.XmlElement;

                    string title = element.GetElementsByTagName("Title")[0].InnerText;
                    string owner = element.GetElementsByTagName("Owner")[0].InnerText;
                    string thumbnail = element.GetElementsByTagName("Thumbnail")[0].InnerText;
                    string channel = element.GetElementsByTagName("Channel")[0].InnerText;
                    string service = element.GetElementsByTagName("Service")[0].InnerText;
                    string videoType = element.GetElementsByTagName("VideoType")[0].InnerText;
                    string url = element.GetElementsByTagName("Url")[0].InnerText;

                    AddLiveStream(LiveStream.CreateLiveStream(id, title, owner, thumbnail, channel, service, videoType, url));  
                }

                // Returns -1 when the collection is still empty, and 0 otherwise.
                return liveStreamCollection.Count == 0 ? -1 : 0;
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the exception's stack trace to this line.
                throw ex;
            }
        }

        /// <summary>Load LiveStream(Registry) item</summary>
        /// <returns>UI index of selected item</returns>
        public int LoadLiveStreamCollectionFromUserSaved()
        {
            liveStreamCollection.Clear();
            LiveStream[] liveStreams = null;

            using (RegistryKey videoListKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PELRAVEL\DXHook\VideoList"))
            {
                if (videoListKey != null && videoListKey.GetSubKeyNames() != null)
                {
                    var subKeyNames = videoListKey.GetSubKeyNames();
                    // Each subkey's entry is placed at its stored Index, so the Index values must
                    // be a distinct set 0..n-1; a subkey with no Index value is placed at 0.
                    liveStreams = new LiveStream[subKeyNames.Length];

                    foreach (string key in subKeyNames)
                    {
                        string stringValue = "";
                        int intValue = 0;
                        string id = key;

                        int index = 0;
                        string title = "";
                        string owner = "";
                        string url = "";
                        string thumbnail = "";
                        string channel = "";
                        string service = "";
                        string videoType = "";

                        if (Reg.GetRegKey(@"VideoList\" + key, "Index", out intValue))
                        {
                            index = intValue;
                        }

                        if (Reg.GetRegKey(@"VideoList\" + key, "Title", out stringValue))
                        {
                            title = stringValue;
                        }

                        if (Reg.GetRegKey(@"VideoList\" + key, "Owner", out stringValue))
                        {
                            owner = stringValue;
                        }

                        if (Reg.GetRegKey(@"VideoList\" + key, "Url", out stringValue))
                        {
                            url = stringValue;
                        }

                        if (Reg.GetRegKey(@"VideoList\" + key, "Thumbnail", out stringValue))
                        {
                            thumbnail = stringValue;
                        }

                        if (Reg.GetRegKey(@"VideoList\" + key, "Channel", out stringValue))
                        {
                            channel = stringValue;
                        }

                        if (Reg.GetRegKey(@"VideoList\" + key, "Service", out stringValue))
                        {
                            service = stringValue;
                        }

                        if (Reg.GetRegKey(@"VideoList\" + key, "VideoType", out stringValue))
                        {
                            videoType = stringValue;
                        }

                        liveStreams[index] = LiveStream.CreateLiveStream(id, title, owner, thumbnail, channel, service, videoType, url);
                    }
                }
            }

            if (liveStreams != null)
            {
                // Walks from the highest Index down, so with Index values 0, 1 and 2 the
                // collection becomes [2,1,0], the same order AddLiveStream builds.
                for (int i = liveStreams.Length - 1; i >= 0; i--)
                {
                    liveStreamCollection.Add(liveStreams[i]);
                }
            }

            string selected = null;
            // The Selected id written after a successful send picks which item the UI shows; -1
            // means there is no saved selection or it is no longer in the list.
            if (Reg.GetRegKey("VideoList", "Selected", out selected) && !string.IsNullOrWhiteSpace(selected))
            {
                var temp = liveStreamCollection.Where((v) =>
                {
                    return v.Id.Equals(selected);
                });

                if (temp.Count() > 0)
                {
                    return liveStreamCollection.IndexOf(temp.First());
                }
            }

            return -1;
        }

        /// <summary>All of necessary process was started?</summary>
        /// <returns></returns>
        public bool IsInGameProcessReady()
        {
            // Also refreshes both cached process fields, which OnClosing and other methods read
            // again later.
            serviceProc = getProcessInstance(serviceName);
            overlayWindowProc = getProcessInstance(overlayWindowName);

            if (serviceProc != null && overlayWindowProc != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>Start InGameService</summary>
        public void StartupInGameService()
        {
            serviceProc = getProcessInstance(serviceName);

            if (serviceProc == null)
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(InGameDirectory + "\\" + serviceName + ".exe");
                // The "runas" verb asks for elevation, so the user may see an elevation prompt,
                // and the start can fail if it is declined.
                startInfo.Verb = "runas";
                startInfo.WorkingDirectory = InGameDirectory;

                serviceProc = Process.Start(startInfo);
            }
        }

        /// <summary>Start InGameOverlayWindow</summary>
        public void StartupOverlayWindow()
        {
            overlayWindowProc = getProcessInstance(overlayWindowName);

            if (overlayWindowProc == null)
            {
                // In an elevated host, the overlay is started through
                // UserAccessControl.TaskProcessAsUser, and the direct Process.Start below is
                // skipped; a failure throws with the exit code in hex, so 5 becomes "0x5".
                if (UserAccessControl.IsElevated)
                {
                    bool success = UserAccessControl.TaskProcessAsUser(InGameDirectory + "\\" + overlayWindowName + ".exe", null, InGameDirectory, out int exitCode);
                    if (success)
                    {
                        overlayWindowProc = getProcessInstance(overlayWindowName);
                        return;
                    }
                    else
                    {
                        throw new Exception("Task Scheduler result: 0x" + exitCode.ToString("X"));
                    }
                }

                ProcessStartInfo startInfo = new ProcessStartInfo(InGameDirectory + "\\" + overlayWindowName + ".exe");
                startInfo.WorkingDirectory = InGameDirectory;

                overlayWindowProc = Process.Start(startInfo);
            }
        }

        /// <summary>Are necessary process good for sampling operation?</summary>
        /// <returns></returns>
        private bool checkInGameServiceReady()
        {
            serviceProc = getProcessInstance(serviceName);
            // Readiness means the process exists and a "test" message could be written to the
            // pipe; .Result blocks for up to the 500 ms connect timeout.
            return (serviceProc != null) && sendServicePipeMessageAsync("test").Result;
        }

        /// <summary>Are necessary window process good for sampling operation?</summary>
        /// <returns></returns>
        private bool checkInGameOverlayReady()
        {
            overlayWindowProc = getProcessInstance(overlayWindowName);
            int hwnd = 0;
            // The overlay counts as ready only when its process exists and it has stored a
            // non-zero window handle in Settings\OverlayWnd.
            bool bret = (overlayWindowProc != null) && Reg.GetRegKey("Settings", "OverlayWnd", out hwnd) && hwnd != 0;

            // The handle is cached even when the process check fails.
            if (hwnd != 0)
            {
                overlayWindowHandle = new IntPtr(hwnd);
            }

            return bret;
        }

        /// <summary>Wait Name.exe, (Service|WindowClient).exe process started</summary>
        /// <returns></returns>
        public async Task<bool> WaitInGameProcessStartupAsync()
        {
            // Moves the blocking poll in checkInGameProcessStartup off the caller's thread.
            return await Task<bool>.Factory.StartNew(() =>
            {
                return checkInGameProcessStartup();
            });
        }

        /// <summary>
        /// Send overlay url to service
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SendOverlayVideoUrlAsync(LiveStream item)
        {
            try
            {
                StartupInGameService();
                StartupOverlayWindow();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Both processes must be found right after starting; a process that is still coming up
            // fails this check.
            if (!IsInGameProcessReady())
            {
                throw new Exception("Related process not found!");
            }

            return await sendServicePipeMessageAsync(item.Service.ToLowerInvariant() + "=" + item.Url).ContinueWith((antecedent, obj) =>
            {
                if (antecedent.Result)
                {
                    Reg.SetRegKey("VideoList", "Selected", (string)obj);
                }

                return antecedent.Result;
            }, item.Id, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>Send start message to service</summary>
        /// <param name="liveStream">Item of LiveStream</param>
        /// <returns>Message send result</returns>
        public async Task<bool> SendServiceStartAsync(LiveStream liveStream)
        {
            return await sendServicePipeMessageAsync("start|" + liveStream.Service.ToLowerInvariant() + "=" + liveStream.Url).ContinueWith((antecedent) =>
            {
                if (antecedent.Result)
                {
                    Reg.SetRegKey("Settings", "ServiceEnabled", 1);
                    Reg.SetRegKey("VideoList", "Selected", liveStream.Id);
                }

                return antecedent.Result;
            });
        }

        /// <summary>Send stop message to service</summary>
        /// <returns>Message send result</returns>
        public async Task<bool> SendServiceStopAsync()
        {
            // On a successful send, the service is recorded as disabled; a failed send leaves the
            // registry unchanged.
            return await sendServicePipeMessageAsync("stop").ContinueWith((antecedent) =>
            {
                if (antecedent.Result)
                {
                    Reg.SetRegKey("Settings", "ServiceEnabled", 0);
                }

                return antecedent.Result;
            });
        }

        /// <summary>Send settings to service</summary>
        /// <param name="name">Setting name</param>
        /// <param name="value">Setting value</param>
        /// <returns>Message send result</returns>
        public async Task<bool> SendOverlaySettingsAsync(string name, int value)
        {
            // Sends "<name>=<value>"; a name "X" with value 50 is sent as "X=50".
            return await sendServicePipeMessageAsync(name + "=" + value.ToString()).ContinueWith((antecedent, obj) =>
            {
                return antecedent.Result;
            }, value);
        }

        /// <summary>A pipe method to send to service</summary>
        /// <param name="message">Message to send</param>
        /// <returns>Message send result</returns>
        private async Task<bool> sendServicePipeMessageAsync(string message)
        {
            try
            {
                // Opens a new connection for each message and disposes it after the write, so
                // nothing is kept open between calls.
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", @"RalnemexInGameServicePipe", PipeDirection.InOut, PipeOptions.Asynchronous))
                {
                    // The connect attempt blocks for up to 500 ms before the first await, and
                    // throws TimeoutException if no pipe server answers.
                    client.Connect(500);

                    // Message mode can only be set after the connection exists.
                    client.ReadMode = PipeTransmissionMode.Message;

                    byte[] buffer = Encoding.UTF8.GetBytes(message);
                    await client.WriteAsync(buffer, 0, buffer.Length);

                    // True only means the write finished; no reply is read, and any exception,
                    // including a connect timeout, becomes false.
                    return true;
                }
            }
            catch (Exception) { return false; }
        }

        /// <summary>Actual method that check process started</summary>
        /// <returns></returns>
        private bool checkInGameProcessStartup()
        {
            // Polls the service first, then the overlay: each gets up to ten checks 100 ms apart.
            // A failed service check can also spend up to 500 ms connecting, so the wait can take
            // several seconds.
            int count = 0;

            while (!checkInGameServiceReady())
            {
                count++;
                Thread.Sleep(100);

                if (count >= 10)
                {
                    return false;
                }
            }

            count = 0;

            // Only starts once the service check has passed, so the overlay is never reported
            // ready ahead of the service.
            while (!checkInGameOverlayReady())
            {
                count++;
                Thread.Sleep(100);

                if (count >= 10)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
