/*
 * Checks that acts added to ActToSendCache and ActToCheckCache can be read back by a separately
 * constructed cache. TestHost.Install gives each test a new temporary data folder, so no files
 * from another test are seen. Every assertion reads through a new instance, never through the one
 * that made the change.
 */
using LormeDor.Front.Plugin.DeliveryStick;
using LormeDor.Front.Plugin.DeliveryStick.Models;
using Xunit;

namespace DeliveryStick.Tests
{
    /// <summary>
    /// The act caches keep their acts in JSON files in the host's data folder across reloads.
    /// </summary>
    public sealed class ActCacheTests
    {
        /// <summary>
        /// Builds an act with one product line of amount 1.5, the value the first test reads back
        /// after reloading.
        /// </summary>
        private static NewActCache Act(Guid id) =>
            new NewActCache { GuidCache = id, Products = { new ProductionDocumentItem { ProductId = Guid.NewGuid(), Amount = 1.5m } } };

        [Fact]
        public void SavedActsSurviveReload()
        {
            TestHost.Install();
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            var cache = new ActToSendCache();
            cache.CheckAndAdd(Act(first), first);
            cache.CheckAndAdd(Act(second), second);

            // A second instance only finds the act if CheckAndAdd stored it beyond the first
            // instance's memory.
            Assert.Equal(1.5m, new ActToSendCache().CheckAct(first).Products[0].Amount);
            cache.DeleteAct(first);
            var reloaded = new ActToSendCache();
            Assert.Null(reloaded.CheckAct(first));
            Assert.NotNull(reloaded.CheckAct(second));
            cache.DeleteAllAct();
            // DeleteAllAct, called on the first instance, leaves nothing for a later instance to
            // load.
            Assert.Empty(new ActToSendCache()._instanse.Items);
        }

        [Fact]
        public void SentActKeepsItsLatestCodeAcrossReload()
        {
            TestHost.Install();
            var act = Guid.NewGuid();
            var cache = new ActToCheckCache();
            cache.CheckAndAdd(new ActCodeCache { GuidCache = act, Code = "00001" }, act);
            // The same GUID is added twice, and the reload holds a single entry with the later
            // code, so a repeat add replaces the entry.
            cache.CheckAndAdd(new ActCodeCache { GuidCache = act, Code = "00002" }, act);

            Assert.Equal("00002", Assert.Single(new ActToCheckCache()._instanse.Items).Code);
            // DeleteAct with no argument clears every entry.
            cache.DeleteAct();
            Assert.Empty(new ActToCheckCache()._instanse.Items);
        }
    }
}
