using System;
using System.IO;

namespace evlalix
{
    /// <summary>
    /// Represents the method that is called back during a copy or move operation.
    /// </summary>
    public delegate CopyFileCallbackAction CopyFileCallback(
    FileInfo source,
    FileInfo destination,
    object state,
    long totalFileSize,
    long totalBytesTransferred);

    /// <summary>
    /// Indicates actions that can be taken during a copy callback.
    /// </summary>
    public enum CopyFileCallbackAction
    {
        /// <summary>
        /// Continue the copy operation.
        /// </summary>
        Continue,
        /// <summary>
        /// Cancels the copy operation and deletes the destination file if it already exists.
        /// </summary>
        Cancel,
        /// <summary>
        /// Stops the copy operation; can be restarted later.
        /// </summary>
        Stop,
        /// <summary>
        /// Quiet mode = The copy operation continues without generating additional callbacks.
        /// </summary>
        Quiet
    }

    /// <summary>
    /// Options for copying a file.
    /// </summary>
    [Flags]
    public enum CopyFileOptions
    {
        /// <summary>
        /// No options are specified.
        /// </summary>
        None = 0x0,
        /// <summary>
        /// The copy operation fails immediately if the target file already exists.
        /// </summary>
        FailIfDestinationExists = 0x1,
        /// <summary>
        /// The copy operation is restartable.
        /// </summary>
        Restartable = 0x2,
        /// <summary>
        /// The copy succeeds even if the destination cannot be encrypted.
        /// </summary>
        AllowDecryptedDestination = 0x8,
        /// <summary>
        /// Perform all options.
        /// </summary>
        All = FailIfDestinationExists | Restartable | AllowDecryptedDestination,
    }
}
