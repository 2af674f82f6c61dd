namespace LormeDor.Common.Cache
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Newtonsoft.Json;

    /// <summary>
    /// Items keyed by Guid, kept in a JSON file: the constructor loads the file when it exists, and
    /// every change writes it again.
    /// </summary>
    public class SerializableCache<T>
    {
        private readonly string _filePath;

        private readonly Dictionary<Guid, T> _items = new Dictionary<Guid, T>();

        /// <summary>
        /// Loads the cache kept in that file; a missing file gives an empty cache.
        /// </summary>
        public SerializableCache(string filePath)
        {
            _filePath = filePath;
            if (File.Exists(filePath))
            {
                _items = JsonConvert.DeserializeObject<Dictionary<Guid, T>>(File.ReadAllText(filePath)) ?? _items;
            }
        }

        /// <summary>
        /// The items held.
        /// </summary>
        public IEnumerable<T> Items
        {
            get { return _items.Values; }
        }

        /// <summary>
        /// Stores the item under that id, replacing what was there.
        /// </summary>
        public void AddOrUpdate(Guid id, T item)
        {
            _items[id] = item;
            Save();
        }

        /// <summary>
        /// Removes the item with that id.
        /// </summary>
        public void Delete(Guid id)
        {
            _items.Remove(id);
            Save();
        }

        /// <summary>
        /// Removes every item.
        /// </summary>
        public void Clear()
        {
            _items.Clear();
            Save();
        }

        /// <summary>
        /// Finds the item with that id.
        /// </summary>
        public bool TryGetById(Guid id, out T item)
        {
            return _items.TryGetValue(id, out item);
        }

        private void Save()
        {
            File.WriteAllText(_filePath, JsonConvert.SerializeObject(_items, Formatting.Indented));
        }
    }
}
