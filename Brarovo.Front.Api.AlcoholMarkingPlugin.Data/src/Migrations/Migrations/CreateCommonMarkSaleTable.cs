/*
 * Creates the CommonMarkSale table, keyed by a GUID Id, with one row holding a Gtin, product,
 * amount, sale time, order, cheque and session numbers, product group and an optional document
 * link.
 */
using Brarovo.Data;
using Brarovo.Data.Migrations;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
    [MigrationNumber(5)]
    public class CreateCommonMarkSaleTable : BaseMigration
    {
        public override void Execute(StorageDataContext context)
        {
            const string newTable = "CommonMarkSale";
            const string id = "Id";

            // The SQL is one concatenated string, so each fragment must end with ", " or a space.
            // Amount is DECIMAL(29, 4), so 12.5 is held as 12.5000. DocumentId is the only
            // nullable column.
            context.ExecuteCommand($"CREATE TABLE {newTable} " +
                                   $"({id} UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, " +
                                   "Gtin NVARCHAR(4000) NOT NULL, " +
                                   "ProductId UNIQUEIDENTIFIER NOT NULL, " +
                                   "Amount DECIMAL(29, 4) NOT NULL, " +
                                   "SaleDateTime DATETIME NOT NULL, " +
                                   "OrderId UNIQUEIDENTIFIER NOT NULL, " +
                                   "ChequeNumber NVARCHAR(4000) NOT NULL, " +
                                   "CafeSessionNumber NVARCHAR(4000) NOT NULL, " +
                                   "ProductGroup NVARCHAR(4000) NOT NULL, " +
                                   "DocumentId UNIQUEIDENTIFIER NULL)");
        }
    }
}
