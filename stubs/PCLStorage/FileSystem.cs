// Stand-in for PCLStorage's FileSystem, IFileSystem, IFolder and IFile (PCLStorage library): the app's local storage,
// a real folder "LocalStorage" under the phone's data folder (MineTra.Stubs.Phone.DataFolder). No roaming storage.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MineTra.Stubs;

namespace PCLStorage
{
    public enum ExistenceCheckResult
    {
        NotFound,
        FileExists,
        FolderExists
    }

    public enum CreationCollisionOption
    {
        /// <summary>
        /// Only ReplaceExisting is defined in this stub; PCLStorage's CreationCollisionOption also
        /// has GenerateUniqueName, FailIfExists and OpenIfExists.
        /// </summary>
        ReplaceExisting
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
        IFolder RoamingStorage { get; }
    }

    public interface IFolder
    {
        Task<IList<IFile>> GetFilesAsync();
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
        Task<IFile> GetFileAsync(string name);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
    }

    public interface IFile
    {
        string Name { get; }
        Task DeleteAsync();
        Task<string> ReadAllTextAsync();
        Task WriteAllTextAsync(string contents);
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new LocalFileSystem();

        private sealed class LocalFileSystem : IFileSystem
        {
            public IFolder LocalStorage => new LocalFolder(System.IO.Path.Combine(Phone.DataFolder, "LocalStorage"));

            public IFolder RoamingStorage => null;
        }
    }

    internal sealed class LocalFolder : IFolder
    {
        public LocalFolder(string path)
        {
            Directory.CreateDirectory(path);
            Path = path;
        }

        public string Path { get; }

        public Task<IList<IFile>> GetFilesAsync()
        {
            IList<IFile> files = Directory.GetFiles(Path).Select(f => (IFile)new LocalFile(f)).ToList();
            return Task.FromResult(files);
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (File.Exists(path))
                return Task.FromResult(ExistenceCheckResult.FileExists);
            if (Directory.Exists(path))
                return Task.FromResult(ExistenceCheckResult.FolderExists);
            return Task.FromResult(ExistenceCheckResult.NotFound);
        }

        public Task<IFile> GetFileAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path))
                throw new FileNotFoundException("File not found: " + name, path);
            return Task.FromResult<IFile>(new LocalFile(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            // The option argument is ignored. Every call creates the file or empties an existing
            // one, which matches ReplaceExisting, the only value this stub defines.
            File.WriteAllBytes(path, new byte[0]);
            return Task.FromResult<IFile>(new LocalFile(path));
        }
    }

    internal sealed class LocalFile : IFile
    {
        public LocalFile(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path);

        public string Path { get; }

        public Task DeleteAsync()
        {
            if (!File.Exists(Path))
                throw new FileNotFoundException("File not found: " + Name, Path);
            File.Delete(Path);
            return Task.CompletedTask;
        }

        public Task<string> ReadAllTextAsync()
        {
            return File.ReadAllTextAsync(Path);
        }

        public Task WriteAllTextAsync(string contents)
        {
            return File.WriteAllTextAsync(Path, contents ?? string.Empty);
        }
    }
}
