using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Zebra.Sdk.Printer.Discovery.Internal {
    /// <summary>
    /// Internal class that provides discovery related helper methods.
    /// </summary>
    class DiscoveryUtilities {
        
        /// <summary>
        /// Values that identify an old card printer.
        /// </summary>
        private static readonly List<string> cardCmdIdValues = new List<string> { "zmotif" };
        
        /// <summary>
        /// Lower-case model prefixes that identify a card printer; the model is lower-cased before
        /// it is compared with them.
        /// </summary>
        private static readonly List<string> cardModelPrefixes = new List<string> { "zxp", "zc" };
        
        /// <summary>
        /// Inspects a discovered printer properties to determine card printer specific information.
        /// </summary>
        /// <param name="printer">The printer containing discovery data.</param>
        /// <returns><c>true</c> if the printer is a card printer; otherwise, <c>false</c></returns>
        public static bool IsCardPrinter(DiscoveredPrinter printer) {
            bool isCardPrinter = false;

            string model;
            printer.DiscoveryDataMap.TryGetValue("MODEL", out model);

            // The CMD check runs only when MODEL is present, so a printer with a card CMD value
            // but no model is still kept.
            if (!string.IsNullOrEmpty(model)) {
                model = model.ToLower();
                if (HasCardPrinterModelPrefix(model) || IsCardPrinterCmdId(printer)) {
                    isCardPrinter = true;
                }
            }

            return isCardPrinter;
        }

        /// <summary>
        /// Determines whether the specified model contains a known card printer prefix.
        /// </summary>
        /// <param name="model">Model name in lower case.</param>
        /// <returns>
        ///   <c>true</c> if the specified model has a card printer prefix; otherwise, <c>false</c>.
        /// </returns>
        private static bool HasCardPrinterModelPrefix(string model) {
            foreach (string modelPrefix in cardModelPrefixes) {
                if (model.StartsWith(modelPrefix)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines if the printer information indicates a card printer cmd id.
        /// </summary>
        /// <param name="printer">The printer containing discovery data.</param>
        /// <returns><c>true</c> if the printer indicates a card printer cmd id; otherwise, <c>false</c></returns>
        private static bool IsCardPrinterCmdId(DiscoveredPrinter printer) {
            bool isCardCmdIdPrinter = false;

            string cmdId;
            printer.DiscoveryDataMap.TryGetValue("CMD", out cmdId);

            if (! string.IsNullOrEmpty(cmdId)) {
                // An exact match after lower-casing, not a prefix match.
                isCardCmdIdPrinter = cardCmdIdValues.Contains(cmdId.ToLower());
            }
            return isCardCmdIdPrinter;
        }
    }
}
