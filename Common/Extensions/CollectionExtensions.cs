using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace Common.Extensions
{
    /// <summary>
    /// Collection helpers (a null collection counts as empty) and deep copies.
    /// </summary>
    public static class CollectionExtensions
    {
        private static readonly JsonSerializerSettings CloneSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        public static bool IsNotEmpty<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }

        public static bool HasExactlyCount<T>(this IEnumerable<T> source, int count)
        {
            return source != null && source.Count() == count;
        }

        /// <summary>
        /// The list, or a new empty one when it is null.
        /// </summary>
        public static List<T> Initialize<T>(this List<T> list)
        {
            return list ?? new List<T>();
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source ?? Enumerable.Empty<T>());
        }

        /// <summary>
        /// Runs <paramref name="action"/> on each item.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// A deep copy: an object graph that shares nothing with the source, made by a JSON round trip of its public
        /// properties (a reference back to an object already being copied is left out).
        /// </summary>
        public static T Clone<T>(this T source)
        {
            if (source == null)
            {
                return default;
            }

            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source, CloneSettings), CloneSettings);
        }
    }
}
