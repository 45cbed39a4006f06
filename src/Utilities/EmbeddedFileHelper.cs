// Reads the text files embedded in the app assembly. Each file is embedded under
// its path relative to src/ with '/' separators as its resource name, e.g. "Licenses/Splat.txt".
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MineTra.Utilities
{
    public static class EmbeddedFileHelper
    {
        private static Assembly Assembly => typeof(EmbeddedFileHelper).Assembly;

        // The text of the file at path (either separator); null if there is no such file.
        public static string ReadAllText(string path)
        {
            using (var stream = Assembly.GetManifestResourceStream(ToResourceName(path)))
            {
                if (stream == null)
                {
                    return null;
                }

                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        // The paths of the files directly in folder with that extension (given without its dot), e.g. "Licenses/Splat.txt".
        public static IEnumerable<string> GetFilesByExtension(string folder, string extension)
        {
            var prefix = ToResourceName(folder).TrimEnd('/') + "/";
            var suffix = "." + extension;
            return Assembly.GetManifestResourceNames()
                .Where(name => name.StartsWith(prefix) && name.EndsWith(suffix) && name.IndexOf('/', prefix.Length) < 0)
                .OrderBy(name => name)
                .ToList();
        }

        private static string ToResourceName(string path)
        {
            return path.Replace('\\', '/');
        }
    }
}
