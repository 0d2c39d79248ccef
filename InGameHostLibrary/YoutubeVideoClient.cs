/*
 * Looks up YouTube videos by id. One service is built when the client is created, with the API key
 * taken from YOUTUBE_API_KEY at that moment. It serves every request, each request asks only for
 * the snippet part, and the response items come back copied into a new list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Apis.Services;
using Google.Apis.YouTube.v3;
using Google.Apis.YouTube.v3.Data;

namespace InGameHostLibrary
{
    /// <summary>Reads videos through the YouTube Data API, with the key that YOUTUBE_API_KEY holds</summary>
    public class YoutubeVideoClient
    {
        private YouTubeService service = new YouTubeService(new BaseClientService.Initializer
        {
            ApiKey = Environment.GetEnvironmentVariable("YOUTUBE_API_KEY"),
            ApplicationName = "Dragon Eye"
        });

        public async Task<List<Video>> GetVideoById(string videoId)
        {
            VideosResource.ListRequest request = service.Videos.List("snippet");
            request.Id = videoId;

            VideoListResponse response = await request.ExecuteAsync();
            return new List<Video>(response.Items);
        }
    }
}
