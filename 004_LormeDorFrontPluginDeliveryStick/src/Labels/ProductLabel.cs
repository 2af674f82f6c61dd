/*
 * Builds ZPL label text for kitchen products and modifiers, choosing a layout from configuration
 * flags that are read once into static fields. Product entry points first compare the item's
 * kitchen Id with a configured list of cooking places; on a match they return a short rotated
 * label that shows only the name, and otherwise they hand the product, a completion time and an
 * expiration time to a nutrition-label generator. Modifier entry points skip that check and choose
 * among four generators by flag priority. Each generator builds the label from ^XA to ^XZ and then
 * rewrites every multi-byte character as ^FH hex escapes. The finished string is returned to the
 * caller; nothing here talks to a printer.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Security.Policy;
using LormeDor.Front.Plugin.DeliveryStick.Properties;
using QRCoder;
using Resto.Front.Api;

namespace LormeDor.Front.Plugin.DeliveryStick.Labels
{
    /// <summary>
    /// Stateless apart from the configuration snapshot below; each method only builds and returns a
    /// string and writes log lines through PluginContext.Log, so calls can be made in any order and
    /// repeated freely.
    /// </summary>
    public static class ProductLabel
    {
        /// <summary>
        /// Static initializers run once, before the class is first used, so a change to the setting
        /// later in the session does not reach this flag. False sends products that are not in a
        /// cooking place to GenerateZplForProduct; true sends them to GenerateZplFor300dpiProduct.
        /// </summary>
        private static readonly bool _dpiProduct = Configuration.Default.Сonfigpring300dpiProduct;
        /// <summary>
        /// Lowest in the modifier priority chain: it is read only when both _qrdpiModifire and
        /// _dpiModifireSmoke are false. False selects GenerateZplForModifier; true selects the
        /// 300-dpi layout with the shifted columns (the smoke generator with isVaried true, or the
        /// Custom generator, which gives the same output).
        /// </summary>
        private static readonly bool _dpiModifire = Configuration.Default.Сonfigpring300dpiModifire;
        /// <summary>
        /// Second in modifier priority: when _qrdpiModifire is false and this is true, every
        /// modifier entry point calls the smoke generator with isVaried false, and _dpiModifire is
        /// not read.
        /// </summary>
        private static readonly bool _dpiModifireSmoke = Configuration.Default.SmokeСonfigpring300dpiModifire;
        /// <summary>
        /// Highest in modifier priority: when true, all four modifier entry points return
        /// GenerateZplFor300dpiModifier, which has no QR code and no calorie line, whatever the
        /// other two modifier flags hold.
        /// </summary>
        private static readonly bool _qrdpiModifire = Configuration.Default.NoqrModifireprint300dpi;
        /// <summary>
        /// Kitchen Id strings. A product item whose kitchen Id, turned into a string, equals one
        /// entry gets the name-only label. An empty collection means no kitchen matches, so every
        /// product goes to the nutrition layouts.
        /// </summary>
        private static readonly StringCollection cookingPlace = Configuration.Default.BeerCookingPlace;

        /// <summary>
        /// Entry point for kitchen cooking items. It is the only product entry point that logs the
        /// kitchen Id on every call, before the cooking-place scan. The first matching entry
        /// returns the name-only label at once. When nothing matches, the product flag picks a
        /// generator: the standard one gets ProcessingCompleteTime, while the 300-dpi one takes
        /// only the product.
        /// </summary>
        public static string GetProductLabel(IKitchenOrderCookingItem item, IProduct product)
        {
                // Written before the loop, so the log shows the Id that was actually compared,
                // even when no cooking place matches.
                PluginContext.Log.Info($"Kitchen.Id ={item.Kitchen.Id}");

            // Linear scan using ordinal, case-sensitive string equality. A configured entry must
            // match the Id's ToString output character for character, including letter case and
            // separators, or the item falls through to the nutrition layouts.
            for (int i = 0; i < cookingPlace.Count; i++)
            {
                if (item.Kitchen.Id.ToString() == cookingPlace[i])
                {
                    // Logged only on a match, so a missing line in the log means the item used a
                    // nutrition layout.
                    PluginContext.Log.Info($"{item.Kitchen.Id} == {cookingPlace[i]}");

                    var zpl = string.Empty;

                    // ^XA opens the label. The commands that follow set the label home to 30,10,
                    // turn all later fields by 90 degrees with ^FWR, bind font identifier T to a
                    // stored font file and make it the default, and select UTF-8 with ^CI28 before
                    // any text field.
                    zpl += "^XA";
                    zpl += "^LH30,10";
                    // ^FWR sets the default orientation for every later field, so the name below
                    // prints sideways and its ^FT point counts in the rotated frame; removing it
                    // changes where the text lands.
                    zpl += "^FWR";
                    zpl += "^CWT,E:TT0003M_.FNT";
                    zpl += "^CFT,50,50";
                    // ^CI28 makes the printer read field data as UTF-8. This is what lets the byte
                    // escapes produced by the loop below come out as the original characters.
                    zpl += "^CI28";
                    zpl += "^FO115,75";
                    // The name is placed in a centered block 440 dots wide with at most two lines
                    // and 9 dots of extra line spacing, in font 0 at 85 by 60 dots. ^FH turns on
                    // underscore hex escapes for this field, which the rewrite loop below depends
                    // on.
                    zpl += "^FT360,620^A0,85,60^FB440,2,9,C^FH^FD" + product.Name + "^FS";
                    // ^XZ closes the label. Everything after it is text processing on the string,
                    // not more label content.
                    zpl += "^XZ";

                    // The query is built over the string held by zpl at this point. Reassigning
                    // zpl inside the loop therefore does not change what is enumerated, and
                    // Distinct visits each character once. Characters whose UTF-8 form is a single
                    // byte are filtered out, so ASCII commands and digits stay as they are.
                    // Replace then swaps every occurrence of a kept character in one step.
                    foreach (var replacer in zpl
                                            .Distinct()
                                            .Select(c => c.ToString())
                                            .Select(c => new { key = c, UTF8Bytes = Encoding.UTF8.GetBytes(c) })
                                            .Where(c => c.UTF8Bytes.Length > 1))
                    {
                        // Each byte becomes an underscore followed by two lowercase hex digits.
                        // For example, 'é' encodes to two bytes and becomes "_c3_a9", and '€'
                        // encodes to three bytes and becomes "_e2_82_ac". The inserted text is all
                        // ASCII, so later passes never rewrite it again.
                        var dataHex = String.Join("", replacer.UTF8Bytes.Select(c => "_" + BitConverter.ToString(new[] { c }).ToLower()).ToArray());
                        zpl = zpl.Replace(replacer.key, dataHex);
                    }

                    // Returning here skips the configuration-driven layouts, so kitchens in the
                    // cooking-place list never get nutrition labels from this method.
                    return zpl;
                }
            }
            // Reached only when no cooking-place entry matched, including when the collection is
            // empty.
            if (!_dpiProduct)
            {
                // A null ProcessingCompleteTime is passed through; the generator then prints the
                // current time instead.
                return GenerateZplForProduct(product, item.ProcessingCompleteTime, product.ExpirationTime);
            }
            else
            {
                // The 300-dpi product layout receives no item time, so it prints the time at which
                // the label is generated.
                return GenerateZplFor300dpiProduct( product);
            }
        }

        /// <summary>
        /// Same flow as the kitchen cooking-item overload, except that it logs only on a
        /// cooking-place match and passes CookingFinishTime to the standard layout.
        /// </summary>
        internal static string GetProductLabel(IOrderProductItem item, IProduct product)
        {
            for (int i = 0; i < cookingPlace.Count; i++)
            {
                // Ordinal string comparison as in the other product overloads; the Id must match a
                // configured entry exactly.
                if (item.Kitchen.Id.ToString() == cookingPlace[i])
                {
                    PluginContext.Log.Info($"{item.Kitchen.Id} == {cookingPlace[i]}");

                    var zpl = string.Empty;

                    // The name-only label is identical in all three product overloads: rotated
                    // fields, UTF-8 encoding, and a two-line centered name block. A layout change
                    // here has to be repeated in the other two copies to keep them the same.
                    zpl += "^XA";
                    zpl += "^LH30,10";
                    zpl += "^FWR";
                    zpl += "^CWT,E:TT0003M_.FNT";
                    zpl += "^CFT,50,50";
                    zpl += "^CI28";
                    zpl += "^FO115,75";
                    zpl += "^FT360,620^A0,85,60^FB440,2,9,C^FH^FD" + product.Name + "^FS";
                    zpl += "^XZ";

                    // The same escape pass as in the other generators: the query reads the string
                    // as it was before the loop, and only characters of two or more UTF-8 bytes
                    // are rewritten.
                    foreach (var replacer in zpl
                                            .Distinct()
                                            .Select(c => c.ToString())
                                            .Select(c => new { key = c, UTF8Bytes = Encoding.UTF8.GetBytes(c) })
                                            .Where(c => c.UTF8Bytes.Length > 1))
                    {
                        var dataHex = String.Join("", replacer.UTF8Bytes.Select(c => "_" + BitConverter.ToString(new[] { c }).ToLower()).ToArray());
                        zpl = zpl.Replace(replacer.key, dataHex);
                    }

                    // Returns before any flag is checked, so _dpiProduct has no effect on kitchens
                    // in the cooking-place list.
                    return zpl;

                }
            }
            // When the product flag is false the standard layout prints CookingFinishTime, or the
            // current time if that value is null.
            if (!_dpiProduct)
            {
                return GenerateZplForProduct(product, item.CookingFinishTime, product.ExpirationTime);
            }
            else
            {
                // The 300-dpi branch ignores CookingFinishTime and prints the current time.
                return GenerateZplFor300dpiProduct(product);
            }
            
}
        /// <summary>
        /// Modifier label for an order product item, with no cooking-place check. Flag priority is
        /// _qrdpiModifire, then _dpiModifireSmoke, then _dpiModifire. For example, with the first
        /// two false and _dpiModifire true, the last branch runs the smoke generator with isVaried
        /// true. All branches pass CookingFinishTime and the modifier's own ExpirationTime.
        /// </summary>
        internal static string GetModifiersLabel(IOrderProductItem item, IProduct modifier)
        {
            if (_qrdpiModifire )
            {
                // Wins whenever _qrdpiModifire is true, even if the smoke flag is also set.
                return GenerateZplFor300dpiModifier( modifier, item.CookingFinishTime, modifier.ExpirationTime);
            }
            else if (_dpiModifireSmoke )
            {
                // isVaried false gives the label a home Y of 45 and narrower, further-right
                // nutrient columns than the varied geometry.
                return GenerateZplFor300dpiModifierSmoke( modifier, item.CookingFinishTime, modifier.ExpirationTime,false);
            }
            else if (!_dpiModifire)
            {
                // Reached only when the two higher-priority flags are false and _dpiModifire is
                // false; this is the small-font layout.
                return GenerateZplForModifier(modifier, item.CookingFinishTime, modifier.ExpirationTime);
            }
            else
            {
                // The named argument value true selects the shifted geometry: home Y 20 and wider
                // nutrient blocks.
                return GenerateZplFor300dpiModifierSmoke( modifier, item.CookingFinishTime, modifier.ExpirationTime, true);
            }
        }

        /// <summary>
        /// Same dispatch and time source as the order product item overload, but for compound
        /// items; the last branch also uses the smoke generator with isVaried true.
        /// </summary>
        internal static string GetModifiersLabel(IOrderCompoundItem item, IProduct modifier)
        {
            if (_qrdpiModifire )
            {
                // _qrdpiModifire takes precedence here as in the other modifier overloads.
                return GenerateZplFor300dpiModifier( modifier, item.CookingFinishTime, modifier.ExpirationTime);
            }
            else if (_dpiModifireSmoke )
            {
                // Smoke layout with isVaried false, reached when only the smoke flag among the top
                // two is set.
                return GenerateZplFor300dpiModifierSmoke( modifier, item.CookingFinishTime, modifier.ExpirationTime,false);
            }
            else if (!_dpiModifire)
            {
                // The small layout prints CookingFinishTime, or the current time when it is null.
                return GenerateZplForModifier(modifier, item.CookingFinishTime, modifier.ExpirationTime);
            }
            else
            {
                // The shifted smoke geometry, chosen when _dpiModifire is true and the two flags
                // above it are false.
                return GenerateZplFor300dpiModifierSmoke(modifier, item.CookingFinishTime, modifier.ExpirationTime,true);
            }
        }

        /// <summary>
        /// Kitchen modifier entry point. The time comes from ProcessingCompleteTime rather than
        /// CookingFinishTime, and the last branch calls GenerateZplFor300dpiModifierCustom instead
        /// of the smoke generator, giving the same geometry through a separate method.
        /// </summary>
        public static string GetModifiersLabel(IKitchenOrderModifierItem item, IProduct modifier)
        {
            if (_qrdpiModifire )
            {
                // No QR code and no calorie line in this layout, whatever the other modifier flags
                // say.
                return GenerateZplFor300dpiModifier( modifier, item.ProcessingCompleteTime, modifier.ExpirationTime);
            }
            else if ( _dpiModifireSmoke)
            {
                // Smoke geometry with isVaried false for kitchen modifiers.
                return GenerateZplFor300dpiModifierSmoke( modifier, item.ProcessingCompleteTime, modifier.ExpirationTime,false);
            }
            else if (!_dpiModifire)
            {
                // The small-font layout with the kitchen item's processing time.
                return GenerateZplForModifier(modifier, item.ProcessingCompleteTime, modifier.ExpirationTime);
            }
            else
            {
                // The Custom generator is used only from the two kitchen modifier entry points;
                // changes to the smoke layout are not picked up here automatically.
                return GenerateZplFor300dpiModifierCustom(modifier, item.ProcessingCompleteTime, modifier.ExpirationTime);
            }
        }

        /// <summary>
        /// Compound-item product label. It follows the order product item overload: a name-only
        /// label on a cooking-place match, otherwise CookingFinishTime for the standard layout and
        /// the current time for the 300-dpi one.
        /// </summary>
        internal static string GetProductLabel(IOrderCompoundItem item, IProduct product)
        {
            for (int i = 0; i < cookingPlace.Count; i++)
            {
                // An exact ordinal match of the Id string against each configured entry; the first
                // match ends the scan.
                if (item.Kitchen.Id.ToString() == cookingPlace[i])
                {
                    PluginContext.Log.Info($"{item.Kitchen.Id} == {cookingPlace[i]}");
                    // Building the name-only label from here on is a third copy of the same
                    // command sequence used by the other product overloads.
                    var zpl = string.Empty;

                    zpl += "^XA";
                    zpl += "^LH30,10";
                    zpl += "^FWR";
                    zpl += "^CWT,E:TT0003M_.FNT";
                    zpl += "^CFT,50,50";
                    zpl += "^CI28";
                    zpl += "^FO115,75";
                    zpl += "^FT360,620^A0,85,60^FB440,2,9,C^FH^FD" + product.Name + "^FS";
                    zpl += "^XZ";

                    // Rewrites multi-byte characters in the product name into escapes; the fixed
                    // command text of this label is plain ASCII.
                    foreach (var replacer in zpl
                                            .Distinct()
                                            .Select(c => c.ToString())
                                            .Select(c => new { key = c, UTF8Bytes = Encoding.UTF8.GetBytes(c) })
                                            .Where(c => c.UTF8Bytes.Length > 1))
                    {
                        var dataHex = String.Join("", replacer.UTF8Bytes.Select(c => "_" + BitConverter.ToString(new[] { c }).ToLower()).ToArray());
                        zpl = zpl.Replace(replacer.key, dataHex);
                    }

                    // On a match the configuration flags are never read.
                    return zpl;
                }
            }
            // Fallback when the kitchen is not in the cooking-place list.
            if (!_dpiProduct)
            {
                // Passes the compound item's CookingFinishTime; a null value makes the generator
                // print the current time.
                return GenerateZplForProduct(product, item.CookingFinishTime, product.ExpirationTime);
            }
            else
            {
                // Prints the current time, ignoring CookingFinishTime.
                return GenerateZplFor300dpiProduct(product);
            }
        }

        /// <summary>
        /// Builds a modifier label for a kitchen product item, with the same priority chain and
        /// ProcessingCompleteTime as the kitchen modifier overload. The modifier argument supplies
        /// name, nutrition values, QR data and expiration.
        /// </summary>
        public static string GetModifiersLabel(IKitchenOrderProductItem item, IProduct modifier)
        {
            if (_qrdpiModifire )
            {
                // _qrdpiModifire checked first, as in every modifier entry point.
                return GenerateZplFor300dpiModifier( modifier, item.ProcessingCompleteTime, modifier.ExpirationTime);
            }
            else if (_dpiModifireSmoke )
            {
                // Smoke layout without the shifted columns.
                return GenerateZplFor300dpiModifierSmoke( modifier, item.ProcessingCompleteTime, modifier.ExpirationTime,false);
            }
            else if (!_dpiModifire)
            {
                // The small-font layout, with ProcessingCompleteTime or the current time.
                return GenerateZplForModifier(modifier, item.ProcessingCompleteTime, modifier.ExpirationTime);
            }
            else
            {
                // The Custom generator, whose coordinates equal the smoke layout with isVaried
                // true.
                return GenerateZplFor300dpiModifierCustom( modifier, item.ProcessingCompleteTime, modifier.ExpirationTime);
            }
        }

        /// <summary>
        /// 300-dpi modifier layout with name, QR code, calories, a nutrition row, production time
        /// and shelf life. isVaried changes only the label home Y and the x position and width of
        /// the three nutrient value blocks; every other coordinate stays fixed. The optional
        /// default is false, but all callers pass the value explicitly.
        /// </summary>
        private static string GenerateZplFor300dpiModifierSmoke(IProduct modifier, DateTime? processingCompleteTime, TimeSpan? expirationTime, bool isVaried = false)
        {
            PluginContext.Log.Info($"Method GenerateZplFor300dpiModifierSmoke");
            var zpl = string.Empty;

            zpl += "^XA";
            // Label home Y is 20 when isVaried is true and 45 when false. This moves the whole
            // label down 25 dots, because every ^FT is measured from this home.
            zpl += string.Format("^LH35,{0}", isVaried ? 20 : 45);
            zpl += "^CWT,E:TT0003M_.FNT";
            zpl += "^CFT,50,50";
            zpl += "^CI28";
            // The name fits a one-line, 300-dot centered block at 30 by 30 dots, so a long name
            // does not wrap onto a second line.
            zpl += "^FT70,147^A@N,30,30,^FB300,1,7,C^FH^FD" + modifier.Name + "^FS";
            // QR code in normal orientation at magnification 3. In the data, the leading "L" sets
            // error correction and "A" sets automatic input mode; the comma ends those settings,
            // and ForeignName follows as the encoded content. ^FH with a backslash makes the
            // backslash the hex indicator for this field only.
            zpl += "^FT160,250^BQN,3,3^FH\\^FDLA," + modifier.ForeignName + "^FS";
           
            // Calories rounded to two decimals and formatted with the current culture, so the
            // decimal separator follows the machine's regional settings. For example, a value of
            // 123.456 prints as 123.46.
            zpl += string.Format("^FT115,260^A@N,21,21,^FB160,1,6,C^FH^FDКкал: {0}/100г^FS", Math.Round(modifier.FoodValueCaloricity, 2));
            // Fixed caption above the nutrient row; it spans a 400-dot centered block starting at
            // x 1.
            zpl += "^FT1,278^A@N,21,22,^FB400,1,10,C^FH^FDЭнегретическая ценность на 100г.^FS";
            //fat
            zpl += string.Format("^FT{0},305^A@N,21,21,^FB{1},1,6,C^FH^FD{2}^FS", isVaried ? 70 : 85, isVaried ? 93 : 33, Math.Round(modifier.FoodValueFat, 2));
            // Caption placed under the fat value, which sits at x 70, 93 wide (isVaried) or x 85,
            // 33 wide (not varied), both on baseline 305.
            zpl += "^FT60,323^A@N,21,21,^FB75,1,10,C^FH^FDжиры^FS";
            // Carbohydrate value block: x 172, 99 wide when isVaried is true, or x 180, 59 wide
            // when false. All three values share baseline 305 and their captions share 323.
            zpl += string.Format("^FT{0},305^A@N,21,21,^FB{1},1,6,C^FH^FD{2}^FS", isVaried ? 172 : 180, isVaried ? 99 : 59, Math.Round(modifier.FoodValueCarbohydrate, 2));
            zpl += "^FT155,323^A@N,21,21,^FB95,1,10,C^FH^FDуглеводы^FS";
            //belki
            zpl += string.Format("^FT{0},305^A@N,21,21,^FB{1},1,6,C^FH^FD{2}^FS", isVaried ? 275 : 290, isVaried ? 96 : 36, Math.Round(modifier.FoodValueProtein, 2));
            // Protein caption. The value above it sits at x 275, 96 wide (isVaried) or x 290, 36
            // wide (not varied).
            zpl += "^FT269,323^A@N,21,21,^FB75,1,10,C^FH^FDбелки^FS";

            zpl += "^FT30,344^A@N,21,21,^FB375,1,10,C^FH^FDДата и время производства:^FS";
            // Format "dd-MM-yy HH:mm" gives a two-digit day, month and year and a 24-hour time.
            // When processingCompleteTime is null, the time at which the label is built is printed
            // instead.
            zpl += "^FT30,367^A@N,21,21,^FB375,1,10,C^FH^FD" + (processingCompleteTime.HasValue ? processingCompleteTime.Value.ToString("dd-MM-yy HH:mm") : $"{DateTime.Now:dd-MM-yy HH:mm}") + "^FS";
            // The TimeSpan custom format prints days, then hours and minutes with escaped
            // separators. For example, 1 day 6 hours 30 minutes prints "01.06:30", and 12 hours
            // prints "00.12:00". A null expiration leaves only the caption.
            zpl += "^FT90,390^A@N,21,21,^FH^FDСрок хранения: " + (expirationTime.HasValue ? expirationTime.Value.ToString(@"dd\.hh\:mm") : "") + "^FS";

            // Ends the label before the hex rewrite, which works on the whole string including the
            // Cyrillic captions above.
            zpl += "^XZ";

            // Every non-ASCII character in the captions, name and QR data becomes an underscore
            // escape here; plain ASCII text is left as it is.
            foreach (var replacer in zpl
                                    .Distinct()
                                    .Select(c => c.ToString())
                                    .Select(c => new { key = c, UTF8Bytes = Encoding.UTF8.GetBytes(c) })
                                    .Where(c => c.UTF8Bytes.Length > 1))
            {
                // Bytes become "_xx" pairs in lowercase hex and are joined without separators.
                var dataHex = String.Join("", replacer.UTF8Bytes.Select(c => "_" + BitConverter.ToString(new[] { c }).ToLower()).ToArray());
                zpl = zpl.Replace(replacer.key, dataHex);
            }

            return zpl;
        }
        /// <summary>
        /// 300-dpi product layout. It takes only the product, so the production line always shows
        /// the current time and shelf life comes straight from product.ExpirationTime. Both
        /// non-cooking-place product paths use it when _dpiProduct is true.
        /// </summary>
        private static string GenerateZplFor300dpiProduct(IProduct product)
        {
            PluginContext.Log.Info($"Method GenerateZplFor300dpiProduct");
            var zpl = string.Empty;

            zpl += "^XA";
            // Home at 1,53. All ^FT coordinates below are measured from this point.
            zpl += "^LH1,53";
            zpl += "^CWT,E:TT0003M_.FNT";
            zpl += "^CFT,50,50";
            zpl += "^CI28";
            // The name gets up to two centered lines in a 525-dot block at 37 by 37 dots, so this
            // layout allows longer names than the modifier labels.
            zpl += "^FT1,325^A@N,37,37^FB525,2,5,C^FH^FD" + product.Name + "^FS";
            // The QR command and its data are joined across two statements; the printer sees one
            // continuous field from ^FT to ^FS. Magnification is 4 here, against 3 in the 300-dpi
            // modifier layouts.
            zpl += "^FT210,480^BQN,4,4";
            // Backslash becomes the hex indicator for the QR field; "LA," sets error correction
            // and automatic input before the ForeignName content.
            zpl += "^FH\\^FDLA," + product.ForeignName + "^FS";
            
            // Rounded to two decimals and formatted with the current culture.
            zpl += string.Format("^FT118,490^A@N,30,30,^FB280,1,10,C^FH^FDКкал: {0}/100г^FS", Math.Round(product.FoodValueCaloricity, 2));
            // The energy caption is split over two lines (here and the next statement), unlike the
            // single-line caption in the modifier layouts.
            zpl += "^FT1,523^A@N,30,30,^FB530,1,10,C^FH^FDЭнегретическая ценность^FS";
            zpl += "^FT175,555^A@N,30,30,^FB159,1,6,C^FH^FD на 100г.^FS";
            // Fat, carbohydrate and protein values share baseline 585 at x 45, 210 and 360; their
            // captions share baseline 613.
            zpl += string.Format("^FT45,585^A@N,30,30,^FB151,1,10,C^FH^FD{0}^FS", Math.Round(product.FoodValueFat, 2));
            zpl += "^FT55,613^A@N,30,30,^FB95,1,10,C^FH^FDжиры^FS";
            zpl += string.Format("^FT210,585^A@N,30,30,^FB87,1,10,C^FH^FD{0}^FS", Math.Round(product.FoodValueCarbohydrate, 2));
            zpl += "^FT185,613^A@N,30,30,^FB150,1,10,C^FH^FDуглеводы^FS";
            zpl += string.Format("^FT360,585^A@N,30,30,^FB154,1,10,C^FH^FD{0}^FS", Math.Round(product.FoodValueProtein, 2));
            zpl += "^FT340,613^A@N,30,30,^FB165,1,10,C^FH^FDбелки^FS";

            zpl += "^FT35,648^A@N,30,30,^FB464,1,10,C^FH^FDДата и время производства:^FS";
            // The composite format applies the same day-month-year and 24-hour pattern directly to
            // DateTime.Now at build time.
            zpl += string.Format("^FT143,685^A@N,30,30,^FB264,1,10,C^FH^FD{0:dd-MM-yy HH:mm}^FS", DateTime.Now);
            // Reads product.ExpirationTime directly. A null value prints only the caption.
            zpl += "^FT90,715^A@N,30,30,^FH^FDСрок хранения: " + (product.ExpirationTime.HasValue ? product.ExpirationTime.Value.ToString(@"dd\.hh\:mm") : "") + "^FS";

            zpl += "^XZ";

            // The same multi-byte escape pass as the other generators.
            foreach (var replacer in zpl
                                    .Distinct()
                                    .Select(c => c.ToString())
                                    .Select(c => new { key = c, UTF8Bytes = Encoding.UTF8.GetBytes(c) })
                                    .Where(c => c.UTF8Bytes.Length > 1))
            {
                var dataHex = String.Join("", replacer.UTF8Bytes.Select(c => "_" + BitConverter.ToString(new[] { c }).ToLower()).ToArray());
                zpl = zpl.Replace(replacer.key, dataHex);
            }

            return zpl;
        }
        /// <summary>
        /// Standard-resolution product layout: a two-line name, a small QR code, calories, a
        /// nutrient row, production time and shelf life. Both times are supplied by the caller, and
        /// a null completion time falls back to the current time.
        /// </summary>
        private static string GenerateZplForProduct(IProduct product, DateTime? processingCompleteTime, TimeSpan? expirationTime)
        {
            PluginContext.Log.Info($"Method GenerateZplForProduct");
            var zpl = string.Empty;

            zpl += "^XA";
            // Home at 85,10, so this layout starts further right and higher than the 300-dpi
            // product label.
            zpl += "^LH85,10";
            zpl += "^CWT,E:TT0003M_.FNT";
            zpl += "^CFT,50,50";
            zpl += "^CI28";
            // A two-line, 525-wide centered name block at 20 by 25 dots.
            zpl += "^FT70,240^A@N,20,25^FB525,2,5,C^FH^FD" + product.Name + "^FS";
            // QR at magnification 2 with a dot-width parameter of 3; the data follows in the next
            // statement.
            zpl += "^FT280,373^BQN,2,3";
            zpl += "^FH\\^FDLA," + product.ForeignName + "^FS";
            // Calories at 18-dot text beside the QR position, rounded to two decimals in the
            // current culture.
            zpl += string.Format("^FT255,382^A@N,18,18,^FB150,1,10,C^FH^FDКкал: {0}/100г^FS", Math.Round(product.FoodValueCaloricity, 2));
            zpl += "^FT130,405^A@N,20,20,^FB400,1,10,C^FH^FDЭнегретическая ценность на 100г.^FS";
            // Values on baseline 433 at x 158, 282 and 446, with captions on 453. Changing one
            // block's x without its caption misaligns the pair.
            zpl += string.Format("^FT158,433^A@N,18,18,^FB51,1,10,C^FH^FD{0}^FS", Math.Round(product.FoodValueFat, 2));
            zpl += "^FT145,453^A@N,18,18,^FB75,1,10,C^FH^FDжиры^FS";
            zpl += string.Format("^FT282,433^A@N,18,18,^FB87,1,10,C^FH^FD{0}^FS", Math.Round(product.FoodValueCarbohydrate, 2));
            zpl += "^FT282,453^A@N,18,18,^FB100,1,10,C^FH^FDуглеводы^FS";
            zpl += string.Format("^FT446,433^A@N,18,18,^FB54,1,10,C^FH^FD{0}^FS", Math.Round(product.FoodValueProtein, 2));
            zpl += "^FT435,453^A@N,18,18,^FB75,1,10,C^FH^FDбелки^FS";

            zpl += "^FT198,481^A@N,18,18,^FB264,1,10,C^FH^FDДата и время производства:^FS";
            // Uses the caller's completion time when present; otherwise prints the time of label
            // generation.
            zpl += "^FT198,509^A@N,18,18,^FB264,1,10,C^FH^FD" + (processingCompleteTime.HasValue ? processingCompleteTime.Value.ToString("dd-MM-yy HH:mm") : $"{DateTime.Now:dd-MM-yy HH:mm}") + "^FS";
            // Shelf life as days.hours:minutes; empty when no expiration time is set.
            zpl += "^FT231,537^A@N,18,18,^FH^FDСрок хранения: " + (expirationTime.HasValue ? expirationTime.Value.ToString(@"dd\.hh\:mm") : "") + "^FS";

            zpl += "^XZ";

            // Escapes multi-byte characters in the name, QR data and captions.
            foreach (var replacer in zpl
                                    .Distinct()
                                    .Select(c => c.ToString())
                                    .Select(c => new { key = c, UTF8Bytes = Encoding.UTF8.GetBytes(c) })
                                    .Where(c => c.UTF8Bytes.Length > 1))
            {
                var dataHex = String.Join("", replacer.UTF8Bytes.Select(c => "_" + BitConverter.ToString(new[] { c }).ToLower()).ToArray());
                zpl = zpl.Replace(replacer.key, dataHex);
            }

            return zpl;
        }
        /// <summary>
        /// 300-dpi modifier layout without a QR code or calorie line. It is used whenever
        /// _qrdpiModifire is true. Shelf life is split into a caption line and a separate value
        /// line.
        /// </summary>
        private static string GenerateZplFor300dpiModifier( IProduct modifier, DateTime? cookingFinishTime, TimeSpan? expirationTime)
        {
            PluginContext.Log.Info($"Method GenerateZplFor300dpiModifier");
            var zpl = string.Empty;

            zpl += "^XA";
            // Home at 35,50, further down than the smoke and Custom layouts.
            zpl += "^LH35,50";
            zpl += "^CWT,E:TT0003M_.FNT";
            zpl += "^CFT,50,50";
            zpl += "^CI28";

            // A two-line, 340-dot name block at 28 by 28 dots. The nutrient row starts just below
            // at 209.
            zpl += "^FT35,180^A@N,28,28,^FB340,2,5,C^FH^FD" + modifier.Name + "^FS";
            //energy
            zpl += "^FT20,209^A@N,21,22,^FB400,1,10,C^FH^FDЭнегретическая ценность на 100г.^FS";
            //fat
            zpl += string.Format("^FT70,235^A@N,21,21,^FB93,1,6,C^FH^FD{0}^FS", Math.Round(modifier.FoodValueFat, 2));
            // Fat caption under the value at x 70, 93 wide, baseline 235. Carbohydrate (x 172) and
            // protein (x 275) follow the same pattern.
            zpl += "^FT60,253^A@N,21,21,^FB75,1,10,C^FH^FDжиры^FS";
            zpl += string.Format("^FT172,235^A@N,21,21,^FB99,1,6,C^FH^FD{0}^FS", Math.Round(modifier.FoodValueCarbohydrate, 2));
            zpl += "^FT155,253^A@N,21,21,^FB95,1,10,C^FH^FDуглеводы^FS";
            //belki
            zpl += string.Format("^FT275,235^A@N,21,21,^FB96,1,6,C^FH^FD{0}^FS", Math.Round(modifier.FoodValueProtein, 2));
            zpl += "^FT269,253^A@N,21,21,^FB75,1,10,C^FH^FDбелки^FS";

            // Production caption and value sit on baselines 284 and 307, each in a 375-dot
            // centered block.
            zpl += "^FT30,284^A@N,21,21,^FB375,1,10,C^FH^FDДата и время производства:^FS";
            // Falls back to the current time when cookingFinishTime is null.
            zpl += "^FT30,307^A@N,21,21,^FB375,1,10,C^FH^FD" + (cookingFinishTime.HasValue ? cookingFinishTime.Value.ToString("dd-MM-yy HH:mm") : $"{DateTime.Now:dd-MM-yy HH:mm}") + "^FS";
            // The shelf-life caption stands alone on its own line, unlike the other layouts, which
            // append the value to the caption.
            zpl += "^FT140,330^A@N,21,21,^FH^FDСрок хранения: ^FS";
            // The value printed below the caption at x 170; it is an empty field when
            // expirationTime is null.
            zpl += "^FT170,370^A@N,21,21,^FH^FD" + (expirationTime.HasValue ? expirationTime.Value.ToString(@"dd\.hh\:mm") : "") + "^FS";

            zpl += "^XZ";

            // The same escape pass turns the Cyrillic captions and any multi-byte name characters
            // into hex bytes.
            foreach (var replacer in zpl
                                    .Distinct()
                                    .Select(c => c.ToString())
                                    .Select(c => new { key = c, UTF8Bytes = Encoding.UTF8.GetBytes(c) })
                                    .Where(c => c.UTF8Bytes.Length > 1))
            {
                var dataHex = String.Join("", replacer.UTF8Bytes.Select(c => "_" + BitConverter.ToString(new[] { c }).ToLower()).ToArray());
                zpl = zpl.Replace(replacer.key, dataHex);
            }

            return zpl;
        }

        /// <summary>
        /// Same geometry as the smoke layout with isVaried set.
        /// </summary>
        private static string GenerateZplFor300dpiModifierCustom( IProduct modifier, DateTime? processingCompleteTime, TimeSpan? expirationTime)
        {
            // Called only from the two kitchen modifier entry points. Its coordinates are fixed
            // rather than computed from a flag, so a layout change to the smoke generator has to
            // be copied here by hand.
            PluginContext.Log.Info($"Method GenerateZplFor300dpiModifierCustom");
            var zpl = string.Empty;
            zpl += "^XA";
            // Fixed home Y of 20, matching the smoke generator's isVaried value.
            zpl += "^LH35,20";
            zpl += "^CWT,E:TT0003M_.FNT";
            zpl += "^CFT,50,50";
            zpl += "^CI28";
            // A one-line, 300-dot centered name block.
            zpl += "^FT70,147^A@N,30,30,^FB300,1,7,C^FH^FD" + modifier.Name + "^FS";

            //forName
            zpl += "^FT160,250^BQN,3,3^FH\\^FDLA," + modifier.ForeignName + "^FS";

            // Calories at baseline 260 in a 160-dot block, rounded to two decimals in the current
            // culture.
            zpl += string.Format("^FT115,260^A@N,21,21,^FB160,1,6,C^FH^FDКкал: {0}/100г^FS", Math.Round(modifier.FoodValueCaloricity, 2));
            zpl += "^FT1,278^A@N,21,22,^FB400,1,10,C^FH^FDЭнегретическая ценность на 100г.^FS";
            //fat
            zpl += string.Format("^FT70,305^A@N,21,21,^FB93,1,6,C^FH^FD{0}^FS", Math.Round(modifier.FoodValueFat, 2));
            zpl += "^FT60,323^A@N,21,21,^FB75,1,10,C^FH^FDжиры^FS";
            zpl += string.Format("^FT172,305^A@N,21,21,^FB99,1,6,C^FH^FD{0}^FS", Math.Round(modifier.FoodValueCarbohydrate, 2));
            zpl += "^FT155,323^A@N,21,21,^FB95,1,10,C^FH^FDуглеводы^FS";
            //belki
            zpl += string.Format("^FT275,305^A@N,21,21,^FB96,1,6,C^FH^FD{0}^FS", Math.Round(modifier.FoodValueProtein, 2));
            zpl += "^FT269,323^A@N,21,21,^FB75,1,10,C^FH^FDбелки^FS";

            zpl += "^FT30,344^A@N,21,21,^FB375,1,10,C^FH^FDДата и время производства:^FS";
            // Prints the processing time, or the current time when it is null.
            zpl += "^FT30,367^A@N,21,21,^FB375,1,10,C^FH^FD" + (processingCompleteTime.HasValue ? processingCompleteTime.Value.ToString("dd-MM-yy HH:mm") : $"{DateTime.Now:dd-MM-yy HH:mm}") + "^FS";
            // Shelf life appended to the caption; empty when expirationTime is null.
            zpl += "^FT90,390^A@N,21,21,^FH^FDСрок хранения: " + (expirationTime.HasValue ? expirationTime.Value.ToString(@"dd\.hh\:mm") : "") + "^FS";

            zpl += "^XZ";

            // The same UTF-8 escape pass as every other generator here.
            foreach (var replacer in zpl
                                    .Distinct()
                                    .Select(c => c.ToString())
                                    .Select(c => new { key = c, UTF8Bytes = Encoding.UTF8.GetBytes(c) })
                                    .Where(c => c.UTF8Bytes.Length > 1))
            {
                var dataHex = String.Join("", replacer.UTF8Bytes.Select(c => "_" + BitConverter.ToString(new[] { c }).ToLower()).ToArray());
                zpl = zpl.Replace(replacer.key, dataHex);
            }

            return zpl;
        }
        /// <summary>
        /// Small-font modifier layout (11 to 15 dot text, QR at magnification 2). It is chosen only
        /// when all three modifier flags are false. The caller's time and expiration go into the
        /// last three lines.
        /// </summary>
        private static string GenerateZplForModifier(IProduct modifier, DateTime? cookingFinishTime, TimeSpan? expirationTime)
        {
            var zpl = string.Empty;
            // Logged after the string is created but before any content is added; the order has no
            // effect on the output.
            PluginContext.Log.Info($"Method GenerateZplForModifier");
            zpl += "^XA";
            zpl += "^LH35,20";
            zpl += "^CWT,E:TT0003M_.FNT";
            zpl += "^CFT,50,50";
            zpl += "^CI28";
            // A one-line, 230-dot centered name block at 14 by 15 dots, the smallest name of all
            // the layouts.
            zpl += "^FT90,100^A@N,14,15,^FB230,1,9,C^FH^FD" + modifier.Name + "^FS";

            //forName
            zpl += "^FT160,190^BQN,2,2^FH\\^FDLA," + modifier.ForeignName + "^FS";

            // Calories in a 75-dot block at 13-dot text, rounded to two decimals in the current
            // culture.
            zpl += string.Format("^FT160,197^A@N,13,13,^FB75,1,6,C^FH^FDКкал: {0}/100г^FS", Math.Round(modifier.FoodValueCaloricity, 2));
            // The energy caption is split over two lines at 209 and 219 to fit a 159-dot width.
            zpl += "^FT117,209^A@N,13,13,^FB159,1,6,C^FH^FDЭнегретическая ценность^FS";
            zpl += "^FT117,219^A@N,11,11,^FB159,1,6,C^FH^FDна 100г.^FS";
            //fat
            zpl += string.Format("^FT117,237^A@N,11,11,^FB33,1,6,C^FH^FD{0}^FS", Math.Round(modifier.FoodValueFat, 2));
            // Fat caption directly under its value at x 117, 33 wide. Carbohydrates (x 165, 59
            // wide) and protein (x 240, 36 wide) follow at baselines 237 and 247.
            zpl += "^FT117,247^A@N,11,11,^FB33,1,6,C^FH^FDжиры^FS";
            zpl += string.Format("^FT165,237^A@N,11,11,^FB59,1,6,C^FH^FD{0}^FS", Math.Round(modifier.FoodValueCarbohydrate, 2));
            zpl += "^FT165,247^A@N,11,11,^FB59,1,6,C^FH^FDуглеводы^FS";
            //belki
            zpl += string.Format("^FT240,237^A@N,11,11,^FB36,1,6,C^FH^FD{0}^FS", Math.Round(modifier.FoodValueProtein, 2));
            zpl += "^FT240,247^A@N,11,11,^FB36,1,6,C^FH^FDбелки^FS";

            zpl += "^FT110,259^A@N,13,13,^FB175,1,6,C^FH^FDДата и время производства:^FS";
            // Falls back to the current time when cookingFinishTime is null.
            zpl += "^FT110,277^A@N,13,13,^FB175,1,6,C^FH^FD" + (cookingFinishTime.HasValue ? cookingFinishTime.Value.ToString("dd-MM-yy HH:mm") : $"{DateTime.Now:dd-MM-yy HH:mm}") + "^FS";
            // Shelf life at 11-dot text, appended to the caption.
            zpl += "^FT138,295^A@N,11,11,^FH^FDСрок хранения: " + (expirationTime.HasValue ? expirationTime.Value.ToString(@"dd\.hh\:mm") : "") + "^FS";

            zpl += "^XZ";

            // Escapes multi-byte characters before the string is returned.
            foreach (var replacer in zpl
                                    .Distinct()
                                    .Select(c => c.ToString())
                                    .Select(c => new { key = c, UTF8Bytes = Encoding.UTF8.GetBytes(c) })
                                    .Where(c => c.UTF8Bytes.Length > 1))
            {
                var dataHex = String.Join("", replacer.UTF8Bytes.Select(c => "_" + BitConverter.ToString(new[] { c }).ToLower()).ToArray());
                zpl = zpl.Replace(replacer.key, dataHex);
            }

            return zpl;
        }
        

        /// <summary>
        /// Maps text to underscore-prefixed hex tokens one character at a time through a fixed
        /// switch. A case that appends a token ends with continue, which skips the raw append at
        /// the bottom of the loop. Cases ending in break, and any character with no case, such as
        /// digits, spaces and most punctuation, are appended unchanged. A null text argument throws
        /// on ToCharArray.
        /// </summary>
        private static string StringConverTextToHex(string text)
        {

            //extract cyrrilical letter to hex
            var str = "";

            // Works on UTF-16 code units, so each char is matched on its own.
            foreach (char c in text.ToCharArray())
            {
                switch (c)
                {
                    // Every case in this run appends the token written in its case and continues,
                    // so the original character does not appear in the output.
                    case 'й':
                        str += "_D0_B9";//utf 8 
                        continue;
                    case 'Й':
                        str += "_D0_99";//utf 8 
                        continue;
                    case 'ц':
                        str += "_D1_86";//utf 8 
                        continue;
                    case 'Ц':
                        str += "_D0_A6";//utf 8 
                        continue;
                    case 'у':
                        str += "_D1_83";//utf 8 
                        continue;
                    case 'У':
                        str += "_D0_A3";//utf 8 
                        continue;
                    case 'к':
                        str += "_D0_BA";//utf 8 
                        continue;
                    case 'К':
                        str += "_D0_9A";//utf 8 
                        continue;
                    case 'е':
                        str += "_D0_B5";//utf 8 
                        continue;
                    case 'Е':
                        str += "_D0_95";//utf 8 
                        continue;
                    case 'н':
                        str += "_D0_BD";//utf 8 
                        continue;
                    case 'Н':
                        str += "_D0_9D";//utf 8 
                        continue;
                    case 'г':
                        str += "_D0_B3";//utf 8 
                        continue;
                    case 'Г':
                        str += "_D0_93";//utf 8 
                        continue;
                    case 'ш':
                        str += "_D1_88";//utf 8 
                        continue;
                    case 'Ш':
                        str += "_D0_A8";//utf 8 
                        continue;
                    case 'щ':
                        str += "_D1_89";//utf 8 
                        continue;
                    case 'Щ':
                        str += "_D0_A9";//utf 8 
                        continue;
                    case 'з':
                        str += "_D0_B7";//utf 8 
                        continue;
                    case 'З':
                        str += "_D0_97";//utf 8 
                        continue;
                    case 'х':
                        str += "_D1_85";//utf 8 
                        continue;
                    case 'Х':
                        str += "_D0_A5";//utf 8 
                        continue;
                    case 'ъ':
                        str += "_D1_8A";//utf 8 
                        continue;
                    case 'Ъ':
                        str += "_D0_AA";//utf 8 
                        continue;
                    case 'ф':
                        str += "_D1_84";//utf 8 
                        continue;
                    case 'Ф':
                        str += "_D0_A4";//utf 8 
                        continue;
                    case 'ы':
                        str += "_D1_8B";//utf 8 
                        continue;
                    case 'Ы':
                        str += "_D0_AB";//utf 8 
                        continue;
                    case 'в':
                        str += "_D0_B2";//utf 8 
                        continue;
                    case 'В':
                        str += "_D0_92";//utf 8 
                        continue;
                    case 'а':
                        str += "_D0_B0";//utf 8 
                        continue;
                    case 'А':
                        str += "_D0_90";//utf 8 
                        continue;
                    case 'п':
                        str += "_D0_BF";//utf 8 
                        continue;
                    case 'П':
                        str += "_D0_9F";//utf 8 
                        continue;
                    case 'р':
                        str += "_D1_80";//utf 8 
                        continue;
                    case 'Р':
                        str += "_D0_A0";//utf 8 
                        continue;
                    case 'о':
                        str += "_D0_BE";//utf 8 
                        continue;
                    case 'О':
                        str += "_D0_9E";//utf 8 
                        continue;
                    case 'л':
                        str += "_D0_BB";//utf 8 
                        continue;
                    case 'Л':
                        str += "_D0_9B";//utf 8 
                        continue;
                    case 'д':
                        str += "_D0_B4";//utf 8 
                        continue;
                    case 'Д':
                        str += "_D0_94";//utf 8 
                        continue;
                    case 'ж':
                        str += "_D0_B6";//utf 8 
                        continue;
                    case 'Ж':
                        str += "_D0_96";//utf 8 
                        continue;
                    case 'э':
                        str += "_D1_8D";//utf 8 
                        continue;
                    case 'Э':
                        str += "_D0_AD";//utf 8 
                        continue;
                    case 'я':
                        str += "_D1_8F";//utf 8 
                        continue;
                    case 'Я':
                        str += "_D0_AF";//utf 8 
                        continue;
                    case 'ч':
                        str += "_D1_87";//utf 8 
                        continue;
                    case 'Ч':
                        str += "_D0_A7";//utf 8 
                        continue;
                    case 'с':
                        str += "_D1_81";//utf 8 
                        continue;
                    case 'С':
                        str += "_D0_A1";//utf 8 
                        continue;
                    case 'м':
                        str += "_D0_BC";//utf 8 
                        continue;
                    case 'М':
                        str += "_D0_9C";//utf 8 
                        continue;
                    case 'и':
                        str += "_D0_B8";//utf 8 
                        continue;
                    case 'И':
                        str += "_D0_98";//utf 8 
                        continue;
                    case 'т':
                        str += "_D1_82";//utf 8 
                        continue;
                    case 'Т':
                        str += "_D0_A2";//utf 8 
                        continue;
                    case 'ь':
                        str += "_D1_8C";//utf 8 
                        continue;
                    case 'Ь':
                        str += "_D0_AC";//utf 8 
                        continue;
                    case 'б':
                        str += "_D0_B1";//utf 8 
                        continue;
                    case 'Б':
                        str += "_D0_91";//utf 8 
                        continue;
                    case 'ю':
                        str += "_D1_8E";//utf 8 
                        continue;
                    case 'Ю':
                        str += "_D0_AE";//utf 8 
                        continue;

                    // A second run of Cyrillic-block letters handled the same way: fixed token,
                    // then continue.
                    case 'ӑ':
                        str += "_D3_91";//utf 8 
                        continue;
                    case 'Ӑ':
                        str += "_D3_90";//utf 8 
                        continue;
                    case 'ӓ':
                        str += "_D3_93";//utf 8 
                        continue;
                    case 'Ӓ':
                        str += "_D3_92";//utf 8 
                        continue;
                    case 'ә':
                        str += "_D3_99";//utf 8 
                        continue;
                    case 'Ә':
                        str += "_D3_98";//utf 8 
                        continue;
                    case 'ӛ':
                        str += "_D3_9B";//utf 8 
                        continue;
                    case 'Ӛ':
                        str += "_D3_9A";//utf 8 
                        continue;
                    case 'ӕ':
                        str += "_D3_95";//utf 8 
                        continue;
                    case 'Ӕ':
                        str += "_D3_94";//utf 8 
                        continue;
                    case 'ґ':
                        str += "_D2_91";//utf 8 
                        continue;
                    case 'Ґ':
                        str += "_D2_90";//utf 8 
                        continue;
                    case 'ѓ':
                        str += "_D1_93";//utf 8 
                        continue;
                    case 'Ѓ':
                        str += "_D0_83";//utf 8 
                        continue;
                    case 'ғ':
                        str += "_D2_93";//utf 8 
                        continue;
                    case 'Ғ':
                        str += "_D2_92";//utf 8 
                        continue;
                    case 'ӷ':
                        str += "_D3_B7";//utf 8 
                        continue;
                    case 'Ӷ':
                        str += "_D3_B6";//utf 8 
                        continue;
                    case 'ҕ':
                        str += "_D2_95";//utf 8 
                        continue;
                    case 'Ҕ':
                        str += "_D2_94";//utf 8 
                        continue;
                    case 'ђ':
                        str += "_D1_92";//utf 8 
                        continue;
                    case 'Ђ':
                        str += "_D0_82";//utf 8 
                        continue;
                    case 'ѐ':
                        str += "_D1_90";//utf 8 
                        continue;
                    case 'Ѐ':
                        str += "_D0_80";//utf 8 
                        continue;
                    case 'ӗ':
                        str += "_D3_97";//utf 8 
                        continue;
                    case 'Ӗ':
                        str += "_D3_96";//utf 8 
                        continue;
                    case 'ҽ':
                        str += "_D2_BD";//utf 8 
                        continue;
                    case 'Ҽ':
                        str += "_D2_BC";//utf 8 
                        continue;
                    case 'ҿ':
                        str += "_D2_BF";//utf 8 
                        continue;
                    case 'Ҿ':
                        str += "_D2_BE";//utf 8 
                        continue;
                    case 'є':
                        str += "_D1_94";//utf 8 
                        continue;
                    case 'Є':
                        str += "_D0_84";//utf 8 
                        continue;
                    case 'ӂ':
                        str += "_D3_82";//utf 8 
                        continue;
                    case 'Ӂ':
                        str += "_D3_81";//utf 8 
                        continue;
                    case 'җ':
                        str += "_D2_97";//utf 8 
                        continue;
                    case 'Җ':
                        str += "_D2_96";//utf 8 
                        continue;
                    case 'ӝ':
                        str += "_D3_9D";//utf 8 
                        continue;
                    case 'Ӝ':
                        str += "_D3_9C";//utf 8 
                        continue;
                    case 'ҙ':
                        str += "_D2_99";//utf 8 
                        continue;
                    case 'Ҙ':
                        str += "_D2_98";//utf 8 
                        continue;
                    case 'ӟ':
                        str += "_D3_9F";//utf 8 
                        continue;
                    case 'Ӟ':
                        str += "_D3_9E";//utf 8 
                        continue;
                    case 'ӡ':
                        str += "_D3_A1";//utf 8 
                        continue;
                    case 'Ӡ':
                        str += "_D3_A0";//utf 8 
                        continue;
                    case 'ѕ':
                        str += "_D1_95";//utf 8 
                        continue;
                    case 'Ѕ':
                        str += "_D0_85";//utf 8 
                        continue;
                    case 'ѝ':
                        str += "_D1_9D";//utf 8 
                        continue;
                    case 'Ѝ':
                        str += "_D0_8D";//utf 8 
                        continue;
                    case 'ӥ':
                        str += "_D3_A5";//utf 8 
                        continue;
                    case 'Ӥ':
                        str += "_D3_A4";//utf 8 
                        continue;
                    case 'ӣ':
                        str += "_D3_A3";//utf 8 
                        continue;
                    case 'Ӣ':
                        str += "_D3_A2";//utf 8 
                        continue;
                    case 'і':
                        str += "_D1_96";//utf 8 
                        continue;
                    case 'І':
                        str += "_D0_86";//utf 8 
                        continue;
                    case 'ї':
                        str += "_D1_97";//utf 8 
                        continue;
                    case 'Ї':
                        str += "_D0_87";//utf 8 
                        continue;
                    case 'Ӏ':
                        str += "_D3_80";//utf 8 
                        continue;
                    case 'ҋ':
                        str += "_D2_8B";//utf 8 
                        continue;
                    case 'Ҋ':
                        str += "_D2_8A";//utf 8 
                        continue;
                    case 'ј':
                        str += "_D1_98";//utf 8 
                        continue;
                    case 'Ј':
                        str += "_D0_88";//utf 8 
                        continue;
                    case 'қ':
                        str += "_D2_9B";//utf 8 
                        continue;
                    case 'Қ':
                        str += "_D2_9A";//utf 8 
                        continue;
                    case 'ҟ':
                        str += "_D2_9F";//utf 8 
                        continue;
                    case 'Ҟ':
                        str += "_D2_9E";//utf 8 
                        continue;
                    case 'ҡ':
                        str += "_D2_A1";//utf 8 
                        continue;
                    case 'Ҡ':
                        str += "_D2_A0";//utf 8 
                        continue;
                    case 'ӄ':
                        str += "_D3_84";//utf 8 
                        continue;
                    case 'Ӄ':
                        str += "_D3_83";//utf 8 
                        continue;
                    case 'ҝ':
                        str += "_D2_9D";//utf 8 
                        continue;
                    case 'Ҝ':
                        str += "_D2_9C";//utf 8 
                        continue;
                    case 'ӆ':
                        str += "_D3_86";//utf 8 
                        continue;
                    case 'Ӆ':
                        str += "_D3_85";//utf 8 
                        continue;
                    case 'љ':
                        str += "_D1_99";//utf 8 
                        continue;
                    case 'Љ':
                        str += "_D0_89";//utf 8 
                        continue;
                    case 'ӎ':
                        str += "_D3_8E";//utf 8 
                        continue;
                    case 'Ӎ':
                        str += "_D3_8D";//utf 8 
                        continue;
                    case 'ӊ':
                        str += "_D3_8A";//utf 8 
                        continue;
                    case 'Ӊ':
                        str += "_D3_89";//utf 8 
                        continue;
                    case 'ң':
                        str += "_D2_A3";//utf 8 
                        continue;
                    case 'Ң':
                        str += "_D2_A2";//utf 8 
                        continue;
                    case 'ӈ':
                        str += "_D3_88";//utf 8 
                        continue;
                    case 'Ӈ':
                        str += "_D3_87";//utf 8 
                        continue;
                    case 'ҥ':
                        str += "_D2_A5";//utf 8 
                        continue;
                    case 'Ҥ':
                        str += "_D2_A4";//utf 8 
                        continue;
                    case 'њ':
                        str += "_D1_9A";//utf 8 
                        continue;
                    case 'Њ':
                        str += "_D0_8A";//utf 8 
                        continue;
                    case 'ӧ':
                        str += "_D3_A7";//utf 8 
                        continue;
                    case 'Ӧ':
                        str += "_D3_A6";//utf 8 
                        continue;
                    case 'ө':
                        str += "_D3_A9";//utf 8 
                        continue;
                    case 'Ө':
                        str += "_D3_A8";//utf 8 
                        continue;
                    case 'ӫ':
                        str += "_D3_AB";//utf 8 
                        continue;
                    case 'Ӫ':
                        str += "_D3_AA";//utf 8 
                        continue;
                    case 'ҩ':
                        str += "_D2_A9";//utf 8 
                        continue;
                    case 'Ҩ':
                        str += "_D2_A8";//utf 8 
                        continue;
                    case 'ҧ':
                        str += "_D2_A7";//utf 8 
                        continue;
                    case 'Ҧ':
                        str += "_D2_A6";//utf 8 
                        continue;
                    case 'ҏ':
                        str += "_D2_8F";//utf 8 
                        continue;
                    case 'Ҏ':
                        str += "_D2_8E";//utf 8 
                        continue;
                    case 'ҫ':
                        str += "_D2_AB";//utf 8 
                        continue;
                    case 'Ҫ':
                        str += "_D2_AA";//utf 8 
                        continue;
                    case 'ҭ':
                        str += "_D2_AD";//utf 8 
                        continue;
                    case 'Ҭ':
                        str += "_D2_AC";//utf 8 
                        continue;
                    case 'ћ':
                        str += "_D1_9B";//utf 8 
                        continue;
                    case 'Ћ':
                        str += "_D0_8B";//utf 8 
                        continue;
                    case 'ќ':
                        str += "_D1_9C";//utf 8 
                        continue;
                    case 'Ќ':
                        str += "_D0_8C";//utf 8 
                        continue;
                    case 'ў':
                        str += "_D1_9E";//utf 8 
                        continue;
                    case 'Ў':
                        str += "_D0_8E";//utf 8 
                        continue;
                    case 'ӳ':
                        str += "_D3_B3";//utf 8 
                        continue;
                    case 'Ӳ':
                        str += "_D3_B2";//utf 8 
                        continue;
                    case 'ӱ':
                        str += "_D3_B1";//utf 8 
                        continue;
                    case 'Ӱ':
                        str += "_D3_B0";//utf 8 
                        continue;
                    case 'ӯ':
                        str += "_D3_AF";//utf 8 
                        continue;
                    case 'Ӯ':
                        str += "_D3_AE";//utf 8 
                        continue;
                    case 'ү':
                        str += "_D2_AF";//utf 8 
                        continue;
                    case 'Ү':
                        str += "_D2_AE";//utf 8 
                        continue;
                    case 'ұ':
                        str += "_D2_B1";//utf 8 
                        continue;
                    case 'Ұ':
                        str += "_D2_B0";//utf 8 
                        continue;
                    case 'ҳ':
                        str += "_D2_B3";//utf 8 
                        continue;
                    case 'Ҳ':
                        str += "_D2_B2";//utf 8 
                        continue;
                    case 'һ':
                        str += "_D2_BB";//utf 8 
                        continue;
                    case 'Һ':
                        str += "_D2_BA";//utf 8 
                        continue;
                    case 'ҵ':
                        str += "_D2_B5";//utf 8 
                        continue;
                    case 'Ҵ':
                        str += "_D2_B4";//utf 8 
                        continue;
                    case 'ӵ':
                        str += "_D3_B5";//utf 8 
                        continue;
                    case 'Ӵ':
                        str += "_D3_B4";//utf 8 
                        continue;
                    case 'ҷ':
                        str += "_D2_B7";//utf 8 
                        continue;
                    case 'Ҷ':
                        str += "_D2_B6";//utf 8 
                        continue;
                    case 'ӌ':
                        str += "_D3_8C";//utf 8 
                        continue;
                    case 'Ӌ':
                        str += "_D3_8B";//utf 8 
                        continue;
                    case 'ҹ':
                        str += "_D2_B9";//utf 8 
                        continue;
                    case 'Ҹ':
                        str += "_D2_B8";//utf 8 
                        continue;
                    case 'џ':
                        str += "_D1_9F";//utf 8 
                        continue;
                    case 'Џ':
                        str += "_D0_8F";//utf 8 
                        continue;
                    case 'ӹ':
                        str += "_D3_B9";//utf 8 
                        continue;
                    case 'Ӹ':
                        str += "_D3_B8";//utf 8 
                        continue;
                    case 'ҍ':
                        str += "_D2_8D";//utf 8 
                        continue;
                    case 'Ҍ':
                        str += "_D2_8C";//utf 8 
                        continue;
                    case 'ӭ':
                        str += "_D3_AD";//utf 8 
                        continue;
                    case 'Ӭ':
                        str += "_D3_AC";//utf 8 
                        continue;

                    // Latin letters each append the token in their case and continue, except Q, q,
                    // W, w, X and x, which break and so keep the raw character.
                    case 'A':
                        str += "_41";//1b
                        continue;
                    case 'a':
                        str += "_61";//1b
                        continue;
                    case 'B':
                        str += "_42";//1b
                        continue;
                    case 'b':
                        str += "_62";//1b
                        continue;
                    case 'C':
                        str += "_43";//1b
                        continue;
                    case 'c':
                        str += "_63";//1b
                        continue;
                    case 'D':
                        str += "_44";//1b
                        continue;
                    case 'd':
                        str += "_64";//1b
                        continue;
                    case 'E':
                        str += "_45";//1b
                        continue;
                    case 'e':
                        str += "_65";//1b
                        continue;
                    case 'F':
                        str += "_46";//1b
                        continue;
                    case 'f':
                        str += "_66";//1b
                        continue;
                    case 'G':
                        str += "_47";//1b
                        continue;
                    case 'g':
                        str += "_67";//1b
                        continue;
                    case 'H':
                        str += "_48";//1b
                        continue;
                    case 'h':
                        str += "_68";//1b
                        continue;
                    case 'I':
                        str += "_49";//1b
                        continue;
                    case 'i':
                        str += "_69";//1b
                        continue;
                    case 'J':
                        str += "_4A";//1b
                        continue;
                    case 'j':
                        str += "_6A";//1b
                        continue;
                    case 'K':
                        str += "_4B";//1b
                        continue;
                    case 'k':
                        str += "_6B";//1b
                        continue;
                    case 'L':
                        str += "_4C";//1b
                        continue;
                    case 'l':
                        str += "_6C";//1b
                        continue;
                    case 'M':
                        str += "_4D";//1b
                        continue;
                    case 'm':
                        str += "_6D";//1b
                        continue;
                    case 'N':
                        str += "_4E";//1b
                        continue;
                    case 'n':
                        str += "_6E";//1b
                        continue;
                    case 'O':
                        str += "_4F";//1b
                        continue;
                    case 'o':
                        str += "_6F";//1b
                        continue;
                    case 'P':
                        str += "_50";//1b
                        continue;
                    case 'p':
                        str += "_70";//1b
                        continue;
                    // break leaves the switch without appending a token, so control reaches the
                    // raw append and 'Q' is copied unchanged.
                    case 'Q':
                        break;
                    case 'R':
                        str += "_52";//1b
                        continue;
                    case 'q':
                        break;
                    case 'r':
                        str += "_72";//1b
                        continue;
                    case 'S':
                        str += "_53";//1b
                        continue;
                    case 's':
                        str += "_73";//1b
                        continue;
                    case 'T':
                        str += "_54";//1b
                        continue;
                    case 't':
                        str += "_74";//1b
                        continue;
                    case 'U':
                        str += "_55";//1b
                        continue;
                    case 'u':
                        str += "_75";//1b
                        continue;
                    case 'V':
                        str += "_56";//1b
                        continue;
                    case 'v':
                        str += "_76";//1b
                        continue;
                    case 'W':
                        break;
                    case 'w':
                        break;
                    case 'X':
                        break;
                    case 'x':
                        break;
                    case 'Y':
                        str += "_59";//1b
                        continue;
                    case 'y':
                        str += "_79";//1b
                        continue;
                    case 'Z':
                        str += "_5A";//1b
                        continue;
                    case 'z':
                        str += "_7A";//1b
                        continue;
                    // Brackets, backslash, caret, underscore and backtick break, so they are
                    // copied unchanged. This includes '^' and '_', which have special meaning in
                    // ZPL.
                    case '[':
                        break;
                    case '\\':
                        break;
                    case ']':
                        break;
                    case '^':
                        break;
                    case '_':
                        break;
                    case '`':
                        break;

                    // This run of cases, from here to the last case, all break and are copied
                    // unchanged, the same as characters the switch does not list.
                    case 'Ё':
                        break;
                    case 'ё':
                        break;
                    case 'Ѡ':
                        break;
                    case 'ѡ':
                        break;
                    case 'Ѣ':
                        break;
                    case 'ѣ':
                        break;
                    case 'Ѥ':
                        break;
                    case 'ѥ':
                        break;
                    case 'Ѧ':
                        break;
                    case 'ѧ':
                        break;
                    case 'Ѩ':
                        break;
                    case 'ѩ':
                        break;
                    case 'Ѫ':
                        break;
                    case 'ѫ':
                        break;
                    case 'Ѭ':
                        break;
                    case 'ѭ':
                        break;
                    case 'Ѯ':
                        break;
                    case 'ѯ':
                        break;
                    case 'Ѱ':
                        break;
                    case 'ѱ':
                        break;
                    case 'Ѳ':
                        break;
                    case 'ѳ':
                        break;
                    case 'Ѵ':
                        break;
                    case 'ѵ':
                        break;
                    case 'Ѷ':
                        break;
                    case 'ѷ':
                        break;
                    case 'Ѹ':
                        break;
                    case 'ѹ':
                        break;
                    case 'Ѻ':
                        break;
                    case 'ѻ':
                        break;
                    case 'Ѽ':
                        break;
                    case 'ѽ':
                        break;
                    case 'Ѿ':
                        break;
                    case 'ѿ':
                        break;
                    case 'Ҁ':
                        break;
                    case 'ҁ':
                        break;
                    case '҂':
                        break;
                    case '҃':
                        break;
                    case '҄':
                        break;
                    case '҅':
                        break;
                    case '҆':
                        break;
                    case '҇':
                        break;
                    case '҈':
                        break;
                    case '҉':
                        break;
                    case 'ӏ':
                        break;
                }
                // Reached only after a break case or a character with no case; cases that continue
                // never get here.
                str += c.ToString();
            }
            // An empty input returns an empty string, because the loop body never runs.
            return str;
        }
    }
}
