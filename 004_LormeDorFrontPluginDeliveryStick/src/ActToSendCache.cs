/*
 * Keeps a second file-backed cache, ActToSendCache.json, of NewActCache entries keyed by Guid,
 * with add-or-update, single and full deletion, and lookup by Guid. If the underlying
 * SerializableCache cannot be built, the error is logged and _instanse stays null.
 */
namespace LormeDor.Front.Plugin.DeliveryStick
{
    using LormeDor.Common.Cache;
    using LormeDor.Front.Plugin.DeliveryStick.Models;
    using Resto.Front.Api;
    using System;
    using System.IO;
    using RestoPluginContext = Resto.Front.Api.PluginContext;

    public class ActToSendCache
    {
        private const string fileName = "ActToSendCache.json";
        public SerializableCache<NewActCache> _instanse { get; set; }

        public readonly string _cacheFilePath = Path.Combine(RestoPluginContext.Integration.GetDataStorageDirectoryPath(), fileName);

        public ActToSendCache()
        {
            try
            {
                _instanse = new SerializableCache<NewActCache>(_cacheFilePath);
            }
            catch (Exception e)
            {
                RestoPluginContext.Log.Error($"{e}");
            }
        }

        /// <summary>
        /// Any exception is logged and swallowed, so callers get no signal of failure. This
        /// includes one caused by a null _instanse after a failed construction.
        /// </summary>
        public void CheckAndAdd(NewActCache newActCache, Guid guid)
        {
            try
            {
                _instanse.AddOrUpdate(guid, newActCache);
            }
            catch (Exception e)
            {
                RestoPluginContext.Log.Error($"{e}");
            }
        }

        /// <summary>
        /// Unlike the add and lookup methods, this and DeleteAllAct let exceptions reach the
        /// caller.
        /// </summary>
        public void DeleteAct(Guid cacheGuide)
        {
            _instanse.Delete(cacheGuide);
        }

        public void DeleteAllAct()
        {
            _instanse.Clear();
        }

        /// <summary>
        /// Returns the cached act for the Guid, or null when it is absent or the lookup throws;
        /// both null paths also log an error.
        /// </summary>
        public NewActCache CheckAct(Guid num)
        {
            try
            {
                if (_instanse.TryGetById(num, out var result)) return result;
            }
            catch (Exception e)
            {

                RestoPluginContext.Log.Error($"CheckOrder   ", e);
            }
            RestoPluginContext.Log.Error($"Cannot finde order in cache");
            return null;
        }

    }
}
