// Stand-in for part of the Duplicati.Library.Interface library, which no registry here serves:
// only the types and members that the back end uses, written from those uses.
using System;

namespace Duplicati.Library.Interface
{
    /// <summary>
    /// Describes a command line option; the back end only carries it.
    /// </summary>
    public interface ICommandLineArgument
    {
    }

    /// <summary>
    /// An error whose message is meant for the user; helpId names the kind of error.
    /// </summary>
    public class UserInformationException : Exception
    {
        public UserInformationException(string message, string helpId, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Thrown when a server's host key is not the accepted one.
    /// </summary>
    public class HostKeyException : Exception
    {
        public string ReportedHostKey { get; }
        public string AcceptedHostKey { get; }

        public HostKeyException(string message, string reportedHostKey, string acceptedHostKey)
            : base(message)
        {
            ReportedHostKey = reportedHostKey;
            AcceptedHostKey = acceptedHostKey;
        }
    }

    public class FolderMissingException : Exception
    {
        public FolderMissingException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A connection to a backup target.
    /// </summary>
    public interface IBackend : IDisposable
    {
        /// <summary>
        /// Checks that the target can be reached; throws FolderMissingException when its folder is missing.
        /// </summary>
        void Test();

        void CreateFolder();
    }
}
