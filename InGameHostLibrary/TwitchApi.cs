/*
 * Hands out a new Twitch client on each call to GetClient.
 */
using TwitchClientLibrary;
using TwitchClientLibrary.Interfaces;

namespace InGameHostLibrary
{
    public class TwitchApi
    {
        public ITwitchStaticClient GetClient()
        {
            return new TwitchStaticClient();
        }
    }
}
