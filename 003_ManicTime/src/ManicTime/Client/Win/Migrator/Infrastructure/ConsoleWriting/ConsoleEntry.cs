/*
 * Models the entries a console writer can emit as a small type family: a base with nested
 * Progress, Error and Info kinds, each holding one read-only value given to its constructor.
 */
namespace ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    public class ConsoleEntry
    {
        /// <summary>
        /// Private so that only the nested entry types below can derive from ConsoleEntry; outside
        /// code cannot create a bare entry.
        /// </summary>
        private ConsoleEntry()
        {
        }
        
        public class Progress : ConsoleEntry
        {
            private readonly int _value;
            
            public int Value => _value;

            public Progress(int value)
            {
                _value = value;
            }
        }

        public class Error : ConsoleEntry
        {
            private readonly string _message;

            public string Message => _message;

            public Error(string message)
            {
                _message = message;
            }
        }

        public class Info : ConsoleEntry
        {
            private readonly string _message;

            public string Message => _message;

            public Info(string message)
            {
                _message = message;
            }
        }
    }
}
