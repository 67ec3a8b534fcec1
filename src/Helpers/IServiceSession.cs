using System;
namespace QPulseRestService.CoreServices.Helpers
{
    /// <summary>
    /// ServiceSession logs out the current thread's identity on Dispose. Dispose should happen on
    /// the thread that created the session, for example through a using block.
    /// </summary>
    public interface IServiceSession : IDisposable
    {
        /// <summary>
        /// Gets the url for the root of the virtual folder
        /// </summary>
        string VirtualFolderRoot { get; }
        /// <summary>
        /// In ServiceSession this is Documents.svc under VirtualFolderRoot.
        /// </summary>
        string DocumentServicePath { get; }

        /// <summary>
        /// The database connectionstring
        /// </summary>
        string ConnectionString { get; }
        /// <summary>
        /// Gets the connection id for the current connection
        /// </summary>
        string ConnectionID { get; }
        /// <summary>
        /// The culture
        /// </summary>
        string Culture { get; }
        /// <summary>
        /// The sql provider (.bacchus provider)
        /// </summary>
        string Provider { get; }
        /// <summary>
        /// The db type, this is the same as the provider and is what is used in qpulse applications
        /// </summary>
        string DbType { get; }
        /// <summary>
        /// Gets the location of where QPulse main is installed
        /// </summary>
        string QPulseWebAddress { get; }
        /// <summary>
        /// The full name from the user
        /// </summary>
        string FullName { get; }
    }
}
