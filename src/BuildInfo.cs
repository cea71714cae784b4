/*
 * Registers the mod with MelonLoader through an assembly attribute that takes its name, version,
 * author and download link from these constants; Company is not passed.
 */
using MelonLoader;

[assembly: MelonInfo(typeof(the_backrooms.the_backrooms), the_backrooms.BuildInfo.Name, the_backrooms.BuildInfo.Version, the_backrooms.BuildInfo.Author, the_backrooms.BuildInfo.DownloadLink)]

namespace the_backrooms
{
    public static class BuildInfo
    {
        public const string Name = "the_backrooms";
        public const string Author = "Unknown";
        public const string Company = null;
        public const string Version = "1.0.0";
        public const string DownloadLink = null;
    }
}
