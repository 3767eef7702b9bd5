/*
 * Copies a file, or any stream, asynchronously in 64 KiB chunks while reporting the running byte
 * total. CopyAsync opens both files and hands off to the CopyToAsync stream extension below, which
 * runs the read-write loop; cancellation is checked before each open and passed into every read
 * and write.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    public static class FileHelper
    {
        private const int BufferSize = 65536;

        public static async Task CopyAsync(
            string sourceFileName,
            string destinationFileName,
            bool overwrite,
            Action<long> progress,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var sourceStream = File.OpenRead(sourceFileName))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // With overwrite false, FileMode.CreateNew makes the open throw if the destination
                // already exists; with true, FileMode.Create truncates an existing file or creates
                // a new one.
                using (var destinationStream = File.Open(destinationFileName, overwrite ? FileMode.Create : FileMode.CreateNew))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    await sourceStream.CopyToAsync(destinationStream, progress, cancellationToken);
                }
            }
        }

        public static async Task CopyToAsync(this Stream source, Stream destination, Action<long> progress, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var buffer = new byte[BufferSize];
            long totalBytesRead = 0;
            int bytesRead;

            while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) != 0)
            {
                await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
                totalBytesRead += bytesRead;
                // Progress receives the cumulative count, not the chunk size: full reads of a
                // 150,000-byte source report 65536, 131072 and 150000.
                progress?.Invoke(totalBytesRead);
            }
        }
    }
}
