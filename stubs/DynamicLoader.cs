// Stand-in for the backend loader of the Duplicati.Library.DynamicLoader library, which no
// registry here serves. It serves file:// targets for real and refuses every other scheme.
using System;
using System.Collections.Generic;
using System.IO;
using Duplicati.Library.Interface;

namespace Duplicati.Library.DynamicLoader
{
    public static class BackendLoader
    {
        /// <summary>
        /// The options argument is ignored in this stub, whereas Duplicati's loader hands the
        /// options to the backend it creates.
        /// </summary>
        public static IBackend GetBackend(string url, Dictionary<string, string> options)
        {
            var uri = new Utility.Uri(url);
            if (!string.Equals(uri.Scheme, "file", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException($"No backend is available for the scheme '{uri.Scheme}'.");

            return new FileBackend(Uri.UnescapeDataString(uri.Host.Length == 0 ? "/" + uri.Path : uri.Host + "/" + uri.Path));
        }

        private class FileBackend : IBackend
        {
            private readonly string _folder;

            public FileBackend(string folder)
            {
                _folder = folder;
            }

            public void Test()
            {
                if (!Directory.Exists(_folder))
                    throw new FolderMissingException($"The folder {_folder} does not exist.");
            }

            public void CreateFolder() => Directory.CreateDirectory(_folder);

            public void Dispose()
            {
            }
        }
    }
}
