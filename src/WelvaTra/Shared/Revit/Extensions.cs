using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace WelvaTra.Shared.Revit
{
    public static class Extensions
    {
        /// <summary>
        /// Like ToDictionary, but null and duplicate keys are skipped: the first one wins.
        /// </summary>
        public static Dictionary<TKey, TValue> ToDictionarySafe<TSource, TKey, TValue>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector)
        {
            var result = new Dictionary<TKey, TValue>();
            if (source == null) return result;
            foreach (var item in source)
            {
                result.AddSafe(keySelector(item), valueSelector(item));
            }
            return result;
        }

        /// <summary>
        /// Adds the pairs whose key is not there yet.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            if (items == null) return;
            foreach (var item in items)
            {
                dictionary.AddSafe(item.Key, item.Value);
            }
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null) return;
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Adds the value when the key is absent; returns whether it was added.
        /// </summary>
        public static bool AddSafe<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (key == null || dictionary.ContainsKey(key)) return false;
            dictionary.Add(key, value);
            return true;
        }

        /// <summary>
        /// False for a null text.
        /// </summary>
        public static bool ContainsIgnoreCase(this string text, string value)
        {
            return text != null && value != null && text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool EqualsIgnoreCase(this string text, string value)
        {
            return string.Equals(text, value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Converts to a frozen WPF image; a pixel size above 0 decodes it at that width.
        /// </summary>
        public static BitmapImage ToBitmapImage(this System.Drawing.Image image, int pixelSize = 0)
        {
            if (image == null) return null;
            using (var stream = new MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                if (pixelSize > 0) bitmapImage.DecodePixelWidth = pixelSize;
                bitmapImage.StreamSource = stream;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }
    }
}
