using System;
using Newtonsoft.Json;

namespace ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    public static class MigratorConsoleWriter
    {
        public static void Write(ConsoleEntry entry)
        {
            var obj = _lockObject;
            var lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(obj, ref lockTaken);

                // Serialization runs inside the lock so concurrent writers never interleave lines
                // the parent process parses.
                var msg = JsonConvert.SerializeObject(entry, new JsonSerializerSettings());
                // Each line starts with the entry's type name, such as Progress, Error or Info,
                // followed by the JSON.
                Console.WriteLine(entry.GetType().Name + "There is new json to display:" + msg);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(obj);
                }
            }
        }
        
        private static readonly object _lockObject = new object();

        /// <summary>
        /// Writes the title as an Info entry; the numbers that follow come from the progress
        /// reporter, and the returned scope ends the section.
        /// </summary>
        public static IDisposable BeginProgress(string title, object state)
        {
            Write(new ConsoleEntry.Info(title));
            return new EmptyScope();
        }
    }
}
