using System;
using System.Linq;

namespace Examples
{
    /// <summary>Does the host's part for one plug-in: the first argument names it by its folder number.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var rest = args.Skip(1).ToArray();
            switch (args.FirstOrDefault())
            {
                case "001": return Example001.Run(rest);
                case "002": return Example002.Run(rest);
                case "004": return Example004.Run(rest);
                case "005": return Example005.Run(rest);
                case "006": return Example006.Run(rest);
                default:
                    Console.Error.WriteLine("usage: Examples.exe 001|002|004|005|006 [arguments]");
                    return 2;
            }
        }
    }
}
