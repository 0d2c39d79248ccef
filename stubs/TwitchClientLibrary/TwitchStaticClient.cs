// Stand-in for TwitchClientLibrary (a client of Twitch's Kraken API), which no registry here serves,
// with only the members that InGameHostLibrary calls. The service can't be reached: it answers from
// JSON files in the Kraken API's form, in the folder that the environment variable TWITCH_STUB_DIR
// names: streams/<channel>.json ({"stream": {...} or null, "_links": {...}}) and
// channels/<channel>.json (a channel). No file gives null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using TwitchClientLibrary.Interfaces;
using TwitchClientLibrary.Model;

namespace TwitchClientLibrary.Interfaces
{
    public interface ITwitchStaticClient
    {
        StreamResult GetStream(string channel);
        Channel GetChannel(string channel);
    }
}

namespace TwitchClientLibrary.Model
{
    public class StreamResult
    {
        public Stream Stream { get; set; }
        public Dictionary<string, object> Links { get; set; }
    }

    public class Stream
    {
        public Channel Channel { get; set; }
        public object Preview { get; set; }
    }

    public class Channel
    {
        public string Name { get; set; }
        public string Status { get; set; }
        public string DisplayName { get; set; }
        public string Banner { get; set; }
    }
}

namespace TwitchClientLibrary
{
    public class TwitchStaticClient : ITwitchStaticClient
    {
        public StreamResult GetStream(string channel)
        {
            var data = read("streams", channel);
            if (data == null)
            {
                return null;
            }

            var stream = value(data, "stream") as Dictionary<string, object>;
            return new StreamResult
            {
                Stream = stream == null ? null : new Model.Stream { Channel = toChannel(value(stream, "channel") as Dictionary<string, object>), Preview = value(stream, "preview") },
                Links = value(data, "_links") as Dictionary<string, object>
            };
        }

        public Channel GetChannel(string channel)
        {
            var data = read("channels", channel);
            return data == null ? null : toChannel(data);
        }

        private static Dictionary<string, object> read(string folder, string name)
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("TWITCH_STUB_DIR") ?? "", folder, name + ".json");
            return File.Exists(file) ? new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(file)) : null;
        }

        private static object value(Dictionary<string, object> data, string key)
        {
            object result;
            return data.TryGetValue(key, out result) ? result : null;
        }

        private static Channel toChannel(Dictionary<string, object> data)
        {
            return data == null ? null : new Channel
            {
                Name = value(data, "name") as string,
                Status = value(data, "status") as string,
                DisplayName = value(data, "display_name") as string,
                Banner = value(data, "banner") as string
            };
        }
    }
}
