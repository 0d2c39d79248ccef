/*
 * Tests InGameHostViewModel against files in a fresh temporary folder and against the current
 * user's registry under the hook's settings key. They cover reading supported games and detecting
 * them while running, first-run settings, the saved video list, and adding videos and channels by
 * URL. Each test gets a new instance, whose constructor clears the registry tree and prepares a
 * cwd folder with a link. Every view model must come from createViewModel, so that the current
 * directory and both folder properties point at this test's folder.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using InGameHostLibrary;
using Microsoft.Win32;
using Xunit;

// The tests share the registry and the current directory: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InGameHostLibrary.Tests
{
    public class InGameHostViewModelTests
    {
        private const string RegistryRoot = @"SOFTWARE\PELRAVEL\DXHook";
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public InGameHostViewModelTests()
        {
            // The false argument means a missing tree is not an error. xUnit builds a new instance
            // for each test, so each test starts with no saved settings or videos.
            Registry.CurrentUser.DeleteSubKeyTree(RegistryRoot, false);

            // Mono gives the assembly's folder as "file:/abs/dir", a relative path: a symlink named
            // "file:" to "/" in the current directory, outside the searched folder, resolves it.
            Directory.CreateDirectory(Path.Combine(folder, "cwd"));
            // WaitForExit ensures the link exists before any view model is created.
            Process.Start(new ProcessStartInfo("ln", "-s / file:") { WorkingDirectory = Path.Combine(folder, "cwd"), UseShellExecute = false }).WaitForExit();
        }

        private InGameHostViewModel createViewModel()
        {
            // Set before each construction, because the "file:" link lives only in this test's cwd
            // folder.
            Directory.SetCurrentDirectory(Path.Combine(folder, "cwd"));

            var viewModel = new InGameHostViewModel();
            // Mono maps backslashes only in absolute paths: point the view model at this test's folder.
            viewModel.CurrentDirectory = folder;
            viewModel.InGameDirectory = folder;
            return viewModel;
        }

        private void write(string name, string text)
        {
            // Parent folders are created first, so names like "twitch/streams/live.json" can be
            // written directly.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, name)));
            File.WriteAllText(Path.Combine(folder, name), text);
        }

        private static string game(string id, string fileName, string conditions)
        {
            // For example, game("2", "other.exe", "") gives id 2, icon 2.png, one FileName
            // other.exe, display name "Game other.exe" and no support conditions.
            return "<SupportedGame id=\"" + id + "\" iconpath=\"" + id + ".png\"><FileName name=\"" + fileName + "\" /><DisplayName>Game " + fileName + "</DisplayName>" + conditions + "</SupportedGame>";
        }

        [Fact]
        public void SupportedGamesAreReadOncePerIdInTheCurrentLanguageAndFoundWhileRunning()
        {
            // The current culture's two-letter code makes one condition of game 1 match the
            // running language.
            string language = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            string gameFile = Path.Combine(folder, "dragoneye_game");
            // The copy of sleep carries the listed name without ".exe". Started with argument 30,
            // it stays alive long enough for the detection asserts.
            File.Copy("/bin/sleep", gameFile);
            write("Supports.xml", "<SupportedGameList>" +
                game("1", "dragoneye_game.exe", "<SupportConditions language=\"default\">Any</SupportConditions><SupportConditions language=\"" + language + "\">Local</SupportConditions><SupportConditions language=\"default\">Later</SupportConditions>") +
                game("1", "other.exe", "") +
                game("2", "other.exe", "<SupportConditions language=\"default\">First</SupportConditions><SupportConditions language=\"default\">Last</SupportConditions>") +
                "</SupportedGameList>");
            var viewModel = createViewModel();

            Assert.True(viewModel.LoadSupportedGameCollection());
            // The second element with id 1 is dropped: only the first element for an id is kept.
            Assert.Equal(new[] { "1", "2" }, viewModel.SupportedGameCollection.Select(g => g.Id));
            // Game 1 expects Local: the current-language condition wins over both default ones,
            // even the one listed after it. Game 2 has only defaults and expects Last, the final
            // one.
            Assert.Equal(new[] { "Local", "Last" }, viewModel.SupportedGameCollection.Select(g => g.SupportCondition));
            // Only the first id-1 element supplies file names; other.exe from the duplicate is not
            // merged in.
            Assert.Equal(new[] { "dragoneye_game.exe" }, viewModel.SupportedGameCollection[0].FileName);

            string gameName;
            Assert.False(viewModel.IsSupportedGameExists(out gameName));
            using (var running = Process.Start(gameFile, "30"))
            {
                Assert.True(viewModel.IsSupportedGameExists(out gameName));
                Assert.Equal("Game dragoneye_game.exe", gameName);
                // Kill, then wait for exit, so the next check sees no running game.
                running.Kill();
                running.WaitForExit();
            }
            Assert.False(viewModel.IsSupportedGameExists(out gameName));

            // The unclosed SupportedGame element makes the XML malformed. Loading must throw
            // FileLoadException, with the parse failure kept as InnerException.
            write("Supports.xml", "<SupportedGameList><SupportedGame id=\"3\"></SupportedGameList>");
            var error = Assert.Throws<FileLoadException>(() => viewModel.LoadSupportedGameCollection());
            Assert.NotNull(error.InnerException);
        }

        [Fact]
        public void SettingsAreWrittenOnTheFirstRunAndReadBackLater()
        {
            // With no keys present, the first load reports false.
            Assert.False(createViewModel().LoadInGameSettings());

            // The values live in two subkeys, InGameService and Settings, under the same root.
            Registry.CurrentUser.CreateSubKey(RegistryRoot + @"\InGameService").SetValue("OverlayVolume", 30, RegistryValueKind.DWord);
            Registry.CurrentUser.CreateSubKey(RegistryRoot + @"\Settings").SetValue("ServiceEnabled", 1, RegistryValueKind.DWord);
            var viewModel = createViewModel();

            Assert.True(viewModel.LoadInGameSettings());
            Assert.Equal(30, viewModel.OverlayVolume);
            Assert.Equal(1, viewModel.ServiceEnabled);
            // The test never writes OverlayAlpha, so 100 is the value expected without it.
            Assert.Equal(100, viewModel.OverlayAlpha);
        }

        [Fact]
        public void VideoListComesNewestFirstAndKeepsItsOrderThroughReloadAndRemoval()
        {
            // Mono's registry keeps key names in lower case: lower-case ids come back unchanged.
            string videos = "";
            foreach (string id in new[] { "a", "b", "c" })
            {
                videos += "<DefaultVideo id=\"" + id + "\"><Title>" + id + "</Title><Owner /><Thumbnail /><Channel /><Service>Youtube</Service><VideoType>Video</VideoType><Url>u" + id + "</Url></DefaultVideo>";
            }
            write("Default.xml", "<DefaultVideoList>" + videos + "</DefaultVideoList>");

            var viewModel = createViewModel();
            // The entries come back in reverse file order: c, b, a.
            Assert.Equal(0, viewModel.LoadLiveStreamCollectionFromDefault(null));
            Assert.Equal(new[] { "c", "b", "a" }, viewModel.LiveStreamCollection.Select(v => v.Id));

            Registry.CurrentUser.CreateSubKey(RegistryRoot + @"\VideoList").SetValue("Selected", "b");
            viewModel = createViewModel();
            // Selected is b, which stands at index 1 of c, b, a, and that index is the expected
            // result. A fresh view model still sees c, b, a, so the earlier default load saved the
            // list.
            Assert.Equal(1, viewModel.LoadLiveStreamCollectionFromUserSaved());
            Assert.Equal(new[] { "c", "b", "a" }, viewModel.LiveStreamCollection.Select(v => v.Id));
            Assert.Equal("ub", viewModel.LiveStreamCollection[1].Url);

            viewModel.RemoveLiveStream("b");
            viewModel = createViewModel();
            // With b removed, the selection is no longer found, and -1 is expected.
            Assert.Equal(-1, viewModel.LoadLiveStreamCollectionFromUserSaved());
            Assert.Equal(new[] { "c", "a" }, viewModel.LiveStreamCollection.Select(v => v.Id));
        }

        [Fact]
        public async Task VideosAndChannelsAreAddedByUrl()
        {
            // The YouTube and Twitch clients read their answers from JSON files in these folders.
            // The variables are process-wide, which is another reason the tests run one at a time.
            Environment.SetEnvironmentVariable("YOUTUBE_STUB_DIR", Path.Combine(folder, "youtube"));
            Environment.SetEnvironmentVariable("TWITCH_STUB_DIR", Path.Combine(folder, "twitch"));
            write(@"youtube/abcdefghijk.json", "{\"id\": \"abcdefghijk\", \"snippet\": {\"title\": \"Video\", \"channelTitle\": \"Owner\", \"channelId\": \"UC1\", \"thumbnails\": {\"default\": {\"url\": \"d.jpg\"}, \"medium\": {\"url\": \"m.jpg\"}}}}");
            write(@"youtube/bcdefghijkl.json", "{\"id\": \"bcdefghijkl\", \"snippet\": {\"title\": \"Video 2\", \"thumbnails\": {\"default\": {\"url\": \"d2.jpg\"}, \"medium\": {\"url\": \"\"}}}}");
            write(@"twitch/streams/live.json", "{\"stream\": {\"channel\": {\"name\": \"live\", \"status\": \"Playing\", \"display_name\": \"Live\"}, \"preview\": {\"medium\": \"p.jpg\"}}, \"_links\": {}}");
            write(@"twitch/streams/away.json", "{\"stream\": null, \"_links\": {}}");
            write(@"twitch/channels/away.json", "{\"name\": \"away\", \"status\": \"Was playing\", \"display_name\": \"Away\", \"banner\": \"b.jpg\"}");
            var viewModel = createViewModel();

            Assert.Equal(-1, await viewModel.AddLiveStreamFromUrlAsync("https://www.youtube.com/watch?v=abcdefghijk"));
            Assert.Equal(-1, await viewModel.AddLiveStreamFromUrlAsync("youtu.be/bcdefghijkl"));
            Assert.Equal(-1, await viewModel.AddLiveStreamFromUrlAsync("https://www.twitch.tv/live"));
            Assert.Equal(-1, await viewModel.AddLiveStreamFromUrlAsync("twitch.tv/away"));

            // Each addition goes to the front, so reversing the list gives the order of the calls.
            var added = viewModel.LiveStreamCollection.Reverse().ToArray();
            Assert.Equal(new[] { "abcdefghijk", "bcdefghijkl", "live", "away" }, added.Select(v => v.Id));
            // The first video uses its medium thumbnail. The second has an empty medium url and
            // falls back to default. The live stream uses its medium preview, and the offline
            // channel uses its banner.
            Assert.Equal(new[] { "m.jpg", "d2.jpg", "p.jpg", "b.jpg" }, added.Select(v => v.Thumbnail));
            // Both YouTube entries are Video. A stream object gives Live, and a null stream gives
            // Offline.
            Assert.Equal(new[] { "Video", "Video", "Live", "Offline" }, added.Select(v => v.VideoType));
            Assert.Equal("Owner", added[0].Owner);
            // Owner comes from channelTitle for a video and from display_name for an offline
            // channel.
            Assert.Equal("Away", added[3].Owner);

            // The embed URL names the first video's id, which is already listed. It is the oldest
            // of four, so its index 3 comes back.
            Assert.Equal(3, await viewModel.AddLiveStreamFromUrlAsync("http://youtube.com/embed/abcdefghijk"));
            // Each of these throws ArgumentException: a YouTube id with no JSON file, a Twitch
            // channel with neither stream nor channel file, and a URL of neither service.
            foreach (string url in new[] { "https://www.youtube.com/watch?v=nothing1234", "twitch.tv/nobody", "example.com/video" })
            {
                await Assert.ThrowsAsync<ArgumentException>(() => viewModel.AddLiveStreamFromUrlAsync(url));
            }
        }
    }
}
