/*
 * Serializable entry for one solution file: its name, its version string and the SharePoint
 * version flags it supports.
 */
using System;

namespace ElriFen.SharePointInstaller.Model
{
    [Serializable]
    public class SolutionFileInfo
    {
        public String FileName { get; set; }
        public String Version { get; set; }
        public SharePointVersion SharePointVersionSupported { get; set; }
    }
}
