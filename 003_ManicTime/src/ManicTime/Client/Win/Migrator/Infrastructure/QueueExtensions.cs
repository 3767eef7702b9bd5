/*
 * Dequeues up to count items from a Queue or ConcurrentQueue, stopping early when the queue runs
 * out.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Infrastructure
{
    public static class QueueExtensions
    {
        /// <summary>
        /// Lazy iterator: items leave the queue only as the caller enumerates, so an unenumerated
        /// result removes nothing; a count of zero or below yields nothing.
        /// </summary>
        public static IEnumerable<T> DequeueRange<T>(this Queue<T> queue, int count)
        {
            long cnt = 0;
            while (queue.Count > 0 && cnt < count)
            {
                yield return queue.Dequeue();
                cnt++;
            }
        }
        public static IEnumerable<T> DequeueRange<T>(this ConcurrentQueue<T> queue, int count)
        {
            long cnt = 0;
            while (cnt < count)
            {
                if (!queue.TryDequeue(out var value))
                {
                    break;
                }
                yield return value;
                cnt++;
            }
        }
    }
}
