// Stand-in for 004's numbered look-ups (hidden strings and numbers that the first commit does not
// hold): a string look-up gives "#" + its number, a number look-up gives the number itself.
namespace Plugins.Acrobat
{
    internal static class ResourceStore
    {
        public static string LookupString(int id) => "#" + id;
    }

    internal static class ResourceArrays
    {
        public static int GetInt(int id) => id;
    }
}
