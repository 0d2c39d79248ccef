// Stand-in for the YouTube Data API client (Google.Apis.YouTube.v3), which no registry here serves,
// with only the members that InGameHostLibrary calls. The service can't be reached: a video list
// request answers from <videoId>.json, a video resource in the Data API's JSON form, in the folder
// that the environment variable YOUTUBE_STUB_DIR names. No file gives an empty list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Google.Apis.Services;
using Google.Apis.YouTube.v3.Data;
using Newtonsoft.Json;

namespace Google.Apis.YouTube.v3
{
    public class YouTubeService
    {
        public YouTubeService(BaseClientService.Initializer initializer)
        {
            Videos = new VideosResource();
        }

        public VideosResource Videos { get; private set; }
    }

    public class VideosResource
    {
        public ListRequest List(string part)
        {
            return new ListRequest();
        }

        public class ListRequest
        {
            public string Id { get; set; }

            public Task<VideoListResponse> ExecuteAsync()
            {
                var response = new VideoListResponse { Items = new List<Video>() };
                string file = Path.Combine(Environment.GetEnvironmentVariable("YOUTUBE_STUB_DIR") ?? "", Id + ".json");

                if (File.Exists(file))
                {
                    response.Items.Add(JsonConvert.DeserializeObject<Video>(File.ReadAllText(file)));
                }

                return Task.FromResult(response);
            }
        }
    }
}

namespace Google.Apis.YouTube.v3.Data
{
    public class VideoListResponse
    {
        public IList<Video> Items { get; set; }
    }

    public class Video
    {
        public string Id { get; set; }
        public VideoSnippet Snippet { get; set; }
    }

    public class VideoSnippet
    {
        public string Title { get; set; }
        public string ChannelTitle { get; set; }
        public string ChannelId { get; set; }
        public ThumbnailDetails Thumbnails { get; set; }
    }

    public class ThumbnailDetails
    {
        [JsonProperty("default")]
        public Thumbnail Default__ { get; set; }
        public Thumbnail Medium { get; set; }
    }

    public class Thumbnail
    {
        public string Url { get; set; }
    }
}
