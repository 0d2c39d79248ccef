namespace InGameHostLibrary
{
    /// <summary>One saved video or channel of the list</summary>
    public class LiveStream
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Owner { get; set; }
        public string Thumbnail { get; set; }
        public string Channel { get; set; }
        public string Service { get; set; }
        public string VideoType { get; set; }
        public string Url { get; set; }

        public static LiveStream CreateLiveStream(string id, string title, string owner, string thumbnail, string channel, string service, string videoType, string url)
        {
            return new LiveStream { Id = id, Title = title, Owner = owner, Thumbnail = thumbnail, Channel = channel, Service = service, VideoType = videoType, Url = url };
        }

        /// <summary>A copy, so that changing it leaves the listed item alone</summary>
        public T Clone<T>()
        {
            return (T)MemberwiseClone();
        }
    }
}
