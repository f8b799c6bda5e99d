/*
 * Reads a comma-delimited CSV file of menu-item product rows into typed records. CsvHelper matches
 * each header given in a Name attribute to a property of MenuItemProductInfoCsv. All rows are read
 * before the file is closed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Helpers.Csv
{
    /// <summary>
    /// One CSV row. Only expirationDate is marked Optional, so every other column must be present
    /// in the header or reading fails. Empty cells can only map to the nullable properties.
    /// </summary>
    internal class MenuItemProductInfoCsv
    {
        /// <summary>
        /// rawProductId
        /// </summary>
        [Name("rawProductId")]
        public Guid RawProductId { get; set; }

        /// <summary>
        /// rawProductSku
        /// </summary>
        [Name("rawProductSku")]
        public string RawProductArt { get; set; }

        /// <summary>
        /// nameOnTap
        /// </summary>
        [Name("nameOnTap")]
        public string RawProductName { get; set; }

        /// <summary>
        /// saleItemId
        /// </summary>
        [Name("saleItemId")]
        public Guid MenuItemId { get; set; }

        /// <summary>
        /// saleItemSizeId
        /// </summary>
        [Name("saleItemSizeId")]
        public Guid? SizeId { get; set; }

        /// <summary>
        /// litresInPortion
        /// </summary>
        [Name("litresInPortion")]
        public decimal Volume { get; set; }

        /// <summary>
        /// comment
        /// </summary>
        [Name("comment")]
        public string Comment { get; set; }

        /// <summary>
        /// productType
        /// </summary>
        [Name("productType")]
        public AlcoholProductType ProductType { get; set; }

        /// <summary>
        /// expirationDate
        /// </summary>
        [Name("expirationDate")]
        [Optional]
        public long? Expiration { get; set; }
    }

    internal sealed class CsvReaderHelper : ICsvReaderHelper
    {
        /// <summary>
        /// Считывает из файла информацию позиции меню
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IReadOnlyCollection<MenuItemProductInfoCsv> ReadMenuItemProductInfos(string path)
        {
            // The file is opened by path, so a missing or locked file throws here before any
            // parsing starts.
            using (var sr = new StreamReader(path))
            {
                // InvariantCulture fixes number parsing regardless of the machine's culture. For
                // example, litresInPortion must be written as 0.5, not 0,5.
                var csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    Delimiter = ",",
                    Encoding = Encoding.UTF8,
                };

                using (var reader = new CsvReader(sr, csvConfiguration))
                {
                    // ToList forces every row to be parsed while both readers are still open.
                    // Returning the lazy GetRecords sequence would read from disposed readers.
                    return reader.GetRecords<MenuItemProductInfoCsv>().ToList();
                }
            }
        }
    }
}
