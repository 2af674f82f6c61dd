/*
 * Decides whether a discovered printer is a card printer from its discovery data: the lowercased
 * MODEL must start with "zxp" or "zc", or the lowercased CMD must equal "zmotif".
 */
namespace Zebra.Sdk.Printer.Discovery.Internal
{
    internal class DiscoveryUtilities
    {
        /// <summary>
        /// The CMD check is reached only when MODEL is present and non-empty: MODEL "ZC300" gives
        /// true, while an empty MODEL with CMD "ZMOTIF" gives false.
        /// </summary>
        public static bool IsCardPrinter(DiscoveredPrinter printer)
        {
            bool isCardPrinter = false;

            printer.DiscoveryDataMap.TryGetValue("MODEL", out string? value);

            if (!string.IsNullOrEmpty(value))
            {
                value = value.ToLower();

                if (HasCardPrinterModelPrefix(value) || IsCardPrinterCmdId(printer))
                {
                    isCardPrinter = true;
                }
            }

            return isCardPrinter;
        }

        private static readonly List<string> cardCmdIdValues = new()
        {
            "zmotif"
        };

        private static readonly List<string> cardModelPrefixes = new()
        {
            "zxp",
            "zc"
        };

        private static bool HasCardPrinterModelPrefix(string model)
        {
            foreach (string cardPrefix in cardModelPrefixes)
            {
                if (model.StartsWith(cardPrefix))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Exact match after lowercasing, so "ZMOTIF" counts but "ZMOTIF2" does not.
        /// </summary>
        private static bool IsCardPrinterCmdId(DiscoveredPrinter printer)
        {
            bool isCardPrinterCmdId = false;

            printer.DiscoveryDataMap.TryGetValue("CMD", out string? value);

            if (!string.IsNullOrEmpty(value))
            {
                isCardPrinterCmdId = cardCmdIdValues.Contains(value.ToLower());
            }

            return isCardPrinterCmdId;
        }
    }
}
