/*
 * Watches one file path and raises FileChanged when that file is changed, created, deleted or
 * renamed, or when its folder is renamed to or from the expected folder name while holding the
 * file. Start builds two FileSystemWatcher instances on the folder above the file's folder, both
 * including subdirectories: one filtered to the file name, and one that only reports renames.
 * Their events are narrowed by comparing full paths case-insensitively with the stored paths
 * before the event fires. _syncRoot serialises Start, Stop and the change handler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Plugins.CustomTitle
{
    public class CustomTitleFileWatcher
    {
        private readonly object _syncRoot;
        private EventHandler EventHandlerChanged;
        private FileSystemWatcher FileWatcher;
        private FileSystemWatcher parentFileWatcher;
        private readonly string FilePathName;
        private readonly string FileName;
        private readonly string DirectoryName;
        private readonly string DirectoryParentName;

        /// <summary>
        /// Subscribers are combined with a compare-and-swap loop rather than a lock: when another
        /// thread swaps the delegate first, the loop retries with the newer value.
        /// </summary>
        public event EventHandler FileChanged
        {
            add
            {
                EventHandler oldHandler, currentHandler;
                currentHandler = EventHandlerChanged;

                do
                {
                    oldHandler = currentHandler;
                    var newHandler = (EventHandler)Delegate.Combine(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref EventHandlerChanged, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }

            remove
            {
                EventHandler oldHandler, currentHandler;
                currentHandler = EventHandlerChanged;

                do
                {
                    oldHandler = currentHandler;
                    var newHandler = (EventHandler) Delegate.Remove(oldHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref EventHandlerChanged, newHandler, oldHandler);
                }
                while (currentHandler != oldHandler);
            }
        }

        public CustomTitleFileWatcher(string path)
        {
            _syncRoot = new object();
            // A no-op handler that outside code cannot remove, so RaiseOnChanged can invoke the
            // field without a null check.
            EventHandlerChanged = delegate { };
            FilePathName = path;
            DirectoryName = Path.GetDirectoryName(path);
            // For a file directly in a drive root, this is null, and building the watchers in
            // Start throws; the catch there only traces the exception.
            DirectoryParentName = Path.GetDirectoryName(DirectoryName);
            FileName = Path.GetFileName(path);
        }

        public void Start()
        {
            lock (_syncRoot)
            {
                try
                {
                    // Monitor locks are re-entrant, so calling Stop while holding _syncRoot is
                    // allowed; it disposes any earlier watchers before new ones are made.
                    Stop();
                    // configure the file watcher:
                    FileWatcher = new FileSystemWatcher(DirectoryParentName, FileName);
                    FileWatcher.Changed += FileWatcher_Changed;
                    FileWatcher.Created += FileWatcher_Changed;
                    FileWatcher.Renamed += FileWatcher_Changed;
                    FileWatcher.Deleted += FileWatcher_Changed;
                    FileWatcher.IncludeSubdirectories = true;
                    FileWatcher.EnableRaisingEvents = true;
                    // configure the parent directory watcher:
                    parentFileWatcher = new FileSystemWatcher(DirectoryParentName);
                    // Only renames are taken here, so that a rename of the containing folder
                    // itself can be seen.
                    parentFileWatcher.Renamed += FileWatcher_Changed;
                    parentFileWatcher.IncludeSubdirectories = true;
                    parentFileWatcher.EnableRaisingEvents = true;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }
            }
        }

        public void Stop()
        {
            lock (_syncRoot)
            {
                if (FileWatcher != null)
                {
                    FileWatcher.EnableRaisingEvents = false;
                    FileWatcher.Changed -= FileWatcher_Changed;
                    FileWatcher.Created -= FileWatcher_Changed;
                    FileWatcher.Renamed -= FileWatcher_Changed;
                    FileWatcher.Deleted -= FileWatcher_Changed;
                    FileWatcher.Dispose();
                    FileWatcher = null;
                }

                // The parent watcher is torn down separately, so a half-finished Start that made
                // only the first watcher still stops cleanly.
                if (parentFileWatcher == null)
                {
                    return;
                }

                parentFileWatcher.EnableRaisingEvents = false;
                parentFileWatcher.Renamed -= FileWatcher_Changed;
                parentFileWatcher.Dispose();
                parentFileWatcher = null;
            }
        }

        private void FileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            lock (_syncRoot)
            {
                // Events already queued when Stop ran are dropped once the watcher field has been
                // cleared.
                if (FileWatcher == null)
                {
                    return;
                }

                // The name filter also matches files with the same name in other subfolders; only
                // the exact path counts.
                if (string.Equals(e.FullPath, FilePathName, StringComparison.OrdinalIgnoreCase))
                {
                    RaiseOnChanged();
                }
            }
        }

        /// <summary>
        /// Renames reach this overload. For example, with the folder C:\a\b, renaming C:\a\c to
        /// C:\a\b fires if C:\a\b holds the file.
        /// </summary>
        private void FileWatcher_Changed(object sender, RenamedEventArgs e)
        {
            if ((string.Equals(e.OldFullPath, DirectoryName, StringComparison.OrdinalIgnoreCase)
                    && File.Exists(Path.Combine(e.FullPath, FileName)))
                || (string.Equals(e.FullPath, DirectoryName, StringComparison.OrdinalIgnoreCase)
                    && File.Exists(Path.Combine(e.FullPath, FileName)))
                || string.Equals(e.OldFullPath, FilePathName, StringComparison.OrdinalIgnoreCase))
            {
                RaiseOnChanged();
            }
        }

        private void RaiseOnChanged()
        {
            EventHandlerChanged(this, EventArgs.Empty);
        }
    }
}
