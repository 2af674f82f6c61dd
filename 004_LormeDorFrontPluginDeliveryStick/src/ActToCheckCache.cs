/*
 * Keeps a file-backed cache of act codes keyed by Guid in ActCache.json under the plugin data
 * storage directory, wrapping a SerializableCache and logging most failures rather than rethrowing
 * them. AllDocuments reads its Items to match server documents to cached acts.
 */
namespace LormeDor.Front.Plugin.DeliveryStick
{
    using LormeDor.Common.Cache;
    using LormeDor.Front.Plugin.DeliveryStick.Models;
    using Resto.Front.Api;
    using System;
    using System.IO;
    using RestoPluginContext = Resto.Front.Api.PluginContext;
    public class ActToCheckCache
    {
        private const string fileName = "ActCache.json";
        public SerializableCache<ActCodeCache> _instanse { get; set; }

        /// <summary>
        /// Field initializers run before the constructor body, so a failure resolving the storage
        /// directory escapes the constructor's try block.
        /// </summary>
        public readonly string _cacheFilePath = Path.Combine(RestoPluginContext.Integration.GetDataStorageDirectoryPath(), fileName);

        public ActToCheckCache()
        {
            try
            {
                _instanse = new SerializableCache<ActCodeCache>(_cacheFilePath);
            }
            catch (Exception e)
            {
                RestoPluginContext.Log.Error($"{e}");
            }
        }

        public void CheckAndAdd(ActCodeCache number, Guid guid)
        {
            try
            {
                _instanse.AddOrUpdate(guid, number);
            }
            catch (Exception e)
            {
                RestoPluginContext.Log.Error($"{e}");
            }
        }

        public void DeleteAct()
        {
            _instanse.Clear();
        }


    }
}
