/*
 * Matches an argument against a key by case-insensitive prefix and passes its value on only when
 * validation accepts it.
 */
using System;

namespace ManicTime.Client.Win.Migrator.Commands
{
  public static class CommandArgumentHelper
  {
    public static bool TryParse(string arg, string value, string key, Func<string, bool> set)
    {
      // The one callback both stores and validates, and the setter does nothing.
      return TryParse(arg, value, key, set, o => { });
    }

    public static bool TryParse(string arg, string value, string key, Func<string, bool> isValid, Action<string> set)
    {
      if (arg.StartsWith(key, StringComparison.OrdinalIgnoreCase))
      {
        if (isValid(value))
        {
          set(value);

          return true;
        }
      }

      return false;
    }
  }
}
