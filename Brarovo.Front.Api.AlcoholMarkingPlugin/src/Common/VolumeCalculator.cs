/*
 * Works out how much poured strong alcohol the opened bottles can give, and which bottles each
 * requested volume is charged to. GetAvailableVolume adds up what is left across matching active
 * bottles. GetBlockedStrongAlcoholVolumes splits a requested volume over bottles by calling
 * GetBlockedVolumes up to twice: first a return pass over bottles holding cocktail volume, newest
 * opened first, then a pass over active bottles, oldest opened first. The caller's usedVolumes
 * dictionary is shared state: each pass adds what it blocked under (product, pass flag), and later
 * calls write that amount off first, so the same volume is not handed out twice.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Common
{
    using Data.Interfaces;
    using Core;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Data.Extensions;

    internal static class VolumeCalculator
    {
        /// <summary>
        /// For cocktail volume it picks bottles active in front, otherwise bottles active in UTM,
        /// whose ProductId matches the item's RawProductId, and adds up each one's
        /// GetAvailableVolume(); with no match the sum is 0.
        /// </summary>
        internal static decimal GetAvailableVolume(IMenuItemProductInfoEntityItem nomenclatureStrongAlcohol, IList<IOpenForBottlingEntityItem> openForBottlingProducts, bool isCocktailsVolume)
        {
            return openForBottlingProducts.Where(y =>
                    (isCocktailsVolume ? y.IsActiveInFront : y.IsActiveInUtm)
                    && y.ProductId == nomenclatureStrongAlcohol.RawProductId)
                .Sum(y => y.GetAvailableVolume());
        }

        /// <summary>
        /// Each result tuple is (bottle Id, ExciseStamp, Ean, volume blocked on that bottle);
        /// volume and localReturnVolume are local copies here, so whatever stays unassigned after
        /// both passes is not reported back.
        /// </summary>
        internal static IList<(Guid, string, string, decimal)> GetBlockedStrongAlcoholVolumes(Guid productId, 
            decimal volume,
            Dictionary<(Guid productId, bool isCocktailsResult), decimal> usedVolumes, 
            IList<IOpenForBottlingEntityItem> openForBottlingProducts, 
            bool isCocktailsVolume,
            KeyValuePair<Guid, decimal> localReturnVolume,
            ILogAlcoholMarkingPlugin log)
        {
            log.Info($"Volume: {volume} for productId: {productId} into opened order");
            var blockExciseList = new List<(Guid, string, string, decimal)>();
            // The return pass runs only for cocktail volume with a positive return amount; it
            // takes bottles with positive Volume and CocktailsVolume whatever their active flags,
            // newest first.
            if (localReturnVolume.Value > 0 && isCocktailsVolume)
            {
                var boutiqueOpenedProducts = openForBottlingProducts
                    .Where(x => x.ProductId == productId
                                && x.Volume > 0
                                && x.CocktailsVolume > 0)
                    .OrderByDescending(x => x.OpeningDate);

                // A missing key yields a default pair whose Value is 0, so nothing is written off
                // for a product seen for the first time.
                var usedVolume = usedVolumes
                    .FirstOrDefault(x => x.Key.productId == productId && x.Key.isCocktailsResult);
                var cocktailsBottlesFromBoutiqueList = GetBlockedVolumes(boutiqueOpenedProducts.ToList(), productId,
                    ref volume, usedVolume.Value, ref localReturnVolume, true, log);
                var boutiqueBlockedVolume = cocktailsBottlesFromBoutiqueList.Sum(x => x.Item4);
                // Adding the blocked total to the caller's dictionary makes the next call for this
                // product skip that volume.
                if (usedVolumes.ContainsKey((productId, true)))
                {
                    usedVolumes[(productId, true)] += boutiqueBlockedVolume;
                }
                else
                {
                    usedVolumes.Add((productId, true), boutiqueBlockedVolume);
                }

                blockExciseList.AddRange(cocktailsBottlesFromBoutiqueList);
            }

            // If the return pass covered the whole request, the active-bottle pass is skipped.
            if (volume <= 0)
            {
                return blockExciseList;
            }
            var openedProducts = openForBottlingProducts
                .Where(x => (isCocktailsVolume ? x.IsActiveInFront : x.IsActiveInUtm)
                                && x.ProductId == productId
                                && x.ContainsAvailableVolume())
                .OrderBy(x => x.OpeningDate);

            // фильтруем добавленные ранее использованные объемы, 
            // чтобы не заворачивать в несколько чеков одни и те же бутылки
            var activeBottleUsedVolume = usedVolumes
                .FirstOrDefault(x => x.Key.productId == productId && !x.Key.isCocktailsResult);
            // localReturnVolume as left by the return pass goes in here too, so for cocktail
            // volume with some return amount still above 0 this pass also works in return mode.
            var blockedExciseList = GetBlockedVolumes(openedProducts.ToList(), productId, ref volume,
                activeBottleUsedVolume.Value, ref localReturnVolume, isCocktailsVolume, log);
            var blockedVolume = blockedExciseList.Sum(x => x.Item4);
            if (usedVolumes.ContainsKey((productId, false)))
            {
                usedVolumes[(productId, false)] += blockedVolume;
            }
            else
            {
                usedVolumes.Add((productId, false), blockedVolume);
            }

            blockExciseList.AddRange(blockedExciseList);

            return blockExciseList;
        }

        /// <summary>
        /// Walks bottles in the given order, first writing off usedVolume against them, then taking
        /// as much of volume from each as it can until volume reaches 0; volume is ref, so the
        /// caller gets the uncovered rest. Example: volume 50, usedVolume 10, bottles with 30 and
        /// 40 available: the first gives 30-10=20, leaving 30, the second gives 30, result (first,
        /// 20), (second, 30).
        /// </summary>
        internal static List<(Guid, string, string, decimal)> GetBlockedVolumes(IEnumerable<IOpenForBottlingEntityItem> openedForBottlingProducts, 
            Guid productId, 
            ref decimal volume,
            decimal usedVolume,
            ref KeyValuePair<Guid, decimal> localReturnVolume,
            bool isCocktailsVolume,
            ILogAlcoholMarkingPlugin log)
        {
            var blockExciseList = new List<(Guid, string, string, decimal)>();
            // Return mode is fixed once here: each bottle then offers at most the remaining return
            // amount, capped by its CocktailsVolume, and the loop stops once that amount is used
            // up.
            var isCocktailsReturnVolume = isCocktailsVolume && localReturnVolume.Value > 0;

            foreach (var product in openedForBottlingProducts)
            {
                if (isCocktailsReturnVolume && localReturnVolume.Value <= 0)
                {
                    break;
                }
                if (volume == 0)
                {
                    // если на объем блокировки нашли нужное кол-во, то дальше уже не продолжаем
                    break;
                }

                var cocktailsByBottle = product.CocktailsVolume.GetValueOrDefault();
                var availableVolume = isCocktailsReturnVolume ?
                    localReturnVolume.Value < cocktailsByBottle ?
                        localReturnVolume.Value : 
                        cocktailsByBottle :
                    product.GetAvailableVolume();
                log.Info($"AvailableVolume = {availableVolume} according -> Volume - VolumeInOpenedOrder - VolumeInClosedOrder - CocktailsVolume: {product.Volume.GetValueOrDefault()} - {product.VolumeInClosedOrder.GetValueOrDefault()} - {product.CocktailsVolume.GetValueOrDefault()}");
                // usedVolume is consumed in bottle order: for example, 35 used against a bottle
                // with 30 leaves 5 to write off from the next bottle, and this bottle gives
                // nothing.
                if(usedVolume != 0)
                {
                    if(availableVolume - usedVolume > 0)
                    {
                        availableVolume -= usedVolume;
                        if (isCocktailsReturnVolume && localReturnVolume.Value > 0)
                        {
                            var accumulativeVolume = localReturnVolume.Value - usedVolume;
                            localReturnVolume = new KeyValuePair<Guid, decimal>(localReturnVolume.Key, accumulativeVolume < 0 ? 0 : accumulativeVolume);
                        }
                        usedVolume = 0;
                    }
                    else
                    {
                        usedVolume -= availableVolume;
                        if (isCocktailsReturnVolume && localReturnVolume.Value > 0)
                        {
                            var accumulativeVolume = localReturnVolume.Value - availableVolume;
                            localReturnVolume = new KeyValuePair<Guid, decimal>(localReturnVolume.Key, accumulativeVolume < 0 ? 0 : accumulativeVolume);
                        }
                        availableVolume = 0;
                    }
                }
                if(availableVolume <= 0)
                {
                    continue;
                }

                var volumeToBlock = availableVolume - volume;
                log.Info($"Volume to block: {volumeToBlock}. AvailableVolume - volume: {availableVolume} - {volume}");
                if (volumeToBlock < 0)
                {
                    // прибавляем, т.к. у нас volumeToBlock будет отрицательным числом
                    volumeToBlock += volume;
                    // если доступно меньше требуемого, то замещаем из другой бутылки
                    // для этого указываем, сколько надо еще замещать
                    volume -= volumeToBlock;
                }
                else
                {
                    volumeToBlock = volume;
                    // если в текущей доступно больше, чем требуется,
                    // замещать из следующей не будем
                    volume = 0;
                }

                if (isCocktailsReturnVolume && localReturnVolume.Value > 0)
                {
                    var accumulativeVolume = localReturnVolume.Value - volumeToBlock;
                    localReturnVolume = new KeyValuePair<Guid, decimal>(localReturnVolume.Key, accumulativeVolume < 0 ? 0 : accumulativeVolume);
                }
                blockExciseList.Add((product.Id, product.ExciseStamp, product.Ean, volumeToBlock));
            }

            return blockExciseList;
        }
    }
}
