// Stand-in for the host's shared helpers that 006 calls: URL extraction and a dictionary look-up
// that gives the default value for a missing key (net48 has none).
using System;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class UrlHelper
    {
        /// <summary>The address as an absolute URI; one given without a scheme is taken as http.</summary>
        public static Uri ExtractUrl(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri : new Uri("http://" + url);
    }

    public static class DictionaryHelper
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) =>
            dictionary.TryGetValue(key, out var value) ? value : default(TValue);
    }
}
