/*
 * Holds one supported game. Id, display name and window title are set once by the constructor. The
 * icon, the list of file names and the support condition text are assigned later through public
 * setters.
 */
using System;
using System.Collections.Generic;

namespace InGameHostLibrary
{
    /// <summary>One game of Supports.xml</summary>
    public class SupportedGame
    {
        public string Id { get; private set; }
        public string DisplayName { get; private set; }
        public string WindowTitle { get; private set; }
        public Uri Icon { get; set; }
        public List<string> FileName { get; set; }
        public string SupportCondition { get; set; }

        public SupportedGame(string id, string displayName, string windowTitle)
        {
            Id = id;
            DisplayName = displayName;
            WindowTitle = windowTitle;
        }
    }
}
