// App-wide constants: the extensions of the two files saved per project.
namespace MineTra
{
    public static class Constants
    {
        // The project file: the transmitter's configuration as JSON.
        public const string ProjectFileExtension = ".prj";

        // The summary file beside it: a ProjectMetadata as JSON.
        public const string MetaFileExtension = ".meta";
    }
}
