/*
 * General helpers shared by the migrator. They iterate and batch sequences, turn text into
 * reversible hex "hashes" and back, define names used in entity XML text data, and wrap an Autofac
 * container behind IServiceLocator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autofac;

namespace Oblatix.ManicTime.Shared.Helpers
{
    public static class EnumerableHelper
    {
        public static void Each<T>(IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                // An exception thrown by the action stops the loop, and later items are not
                // visited.
                action(item);
            }
        }

        /// <summary>
        /// Lazily cuts the items into arrays of at most size items.
        /// </summary>
        public static IEnumerable<T[]> Batch<T>(IEnumerable<T> items, int size)
        {
            // Nothing runs until the result is enumerated. For example, five items with size 2
            // give [2 items], [2 items], [1 item]. With a size of 0, the count never equals size
            // after an add, so all items come out as one batch.
            var batch = new List<T>(size);
            foreach (var item in items)
            {
                batch.Add(item);
                if (batch.Count == size)
                {
                    // ToArray copies the batch, so clearing the list does not change arrays
                    // already yielded.
                    yield return batch.ToArray();
                    batch.Clear();
                }
            }

            if (batch.Count > 0)
            {
                yield return batch.ToArray();
            }
        }
    }

    /// <summary>
    /// Key "hashes" are the hexadecimal form of the key's UTF-8 bytes, so they turn back into text.
    /// </summary>
    public static class TextHelper
    {
        public static string CreateHashString(string text)
        {
            // Each byte becomes two uppercase hex digits. For example, "Ab" has the bytes 0x41 and
            // 0x62, which give "4162".
            return string.Concat(Encoding.UTF8.GetBytes(text).Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Returns null when the value is not such a hash.
        /// </summary>
        public static string GetTextFromHashString(string hash)
        {
            // A null value or an odd length cannot be byte pairs.
            if (hash == null || hash.Length % 2 != 0)
            {
                return null;
            }

            var bytes = new byte[hash.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                // Either letter case is accepted. Any pair that is not hex makes the whole value
                // not a hash.
                if (!byte.TryParse(hash.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out bytes[i]))
                {
                    return null;
                }
            }

            // Invalid UTF-8 sequences decode to replacement characters instead of failing.
            return Encoding.UTF8.GetString(bytes);
        }
    }

    /// <summary>
    /// Names in the XML text data of source entities: &lt;Item Name="…" ValueType="…"&gt;value&lt;/Item&gt;.
    /// </summary>
    public static class XmlConstants
    {
        public const string Name = "Name";
        public const string ValueType = "ValueType";
        public const string NullValue = "Null";
        public const string RelatedActivityIdValue = "RelatedActivityId";
    }

    public static class UnicodeConstants
    {
        public const char ByteOrderMark = '\uFEFF';
    }
}

namespace Oblatix.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T Resolve<T>();
    }

    public class ContainerServiceLocator : IServiceLocator
    {
        private readonly IContainer container;

        public ContainerServiceLocator(IContainer container)
        {
            this.container = container;
        }

        /// <summary>
        /// Autofac throws when T is not registered.
        /// </summary>
        public T Resolve<T>()
        {
            return container.Resolve<T>();
        }
    }
}

namespace Oblatix.ManicTime.Shared.DocumentTracking
{
    public static class DocumentTypes
    {
        public const string WebSite = "WebSite";
        public const string File = "File";
    }

    public static class Keys
    {
        public const string WebSites = "Web sites";
        public const string Files = "Files";
    }
}

namespace Oblatix.ManicTime.Shared.TimeSheet
{
    public enum RoundingOption
    {
    }

    public enum TotalType
    {
    }
}

namespace Oblatix.ManicTime.Shared.DeviceInformation
{
    public interface IDeviceInfoReader
    {
    }

    public class DeviceInfoReader : IDeviceInfoReader
    {
    }
}
