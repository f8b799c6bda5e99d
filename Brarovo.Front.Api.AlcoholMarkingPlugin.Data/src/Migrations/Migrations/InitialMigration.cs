/*
 * Defines the numbered schema steps for the plugin's local store. Each step is a BaseMigration
 * subclass whose Execute runs against a StorageDataContext. Table-creating steps build full CREATE
 * TABLE statements for context.Execute and take column names from nameof over the model
 * properties. Later steps change existing tables through the inherited AddColumn and AlterColumn
 * helpers. The number in MigrationNumberAttribute, not the class order, decides when a step runs:
 * MigrationsRunner runs every step numbered above the stored version, lowest first, and records
 * each number after it, so later steps rely on tables made by earlier ones.
 */
using LinqToDB.Data;
using System.Data;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
    /// <summary>
    /// Creates MenuItemProductInfo with a GUID primary key; Id, RawProductId, RawProductName,
    /// MenuItemId, Volume, AlcoholProductType and IsUse are NOT NULL, and the other columns accept
    /// NULL.
    /// </summary>
    [MigrationNumberAttribute(1)]
    public class CreateMenuItemProductInfoTableMigration : BaseMigration
    {
        public override void Execute(StorageDataContext context)
        {
            var tableName = "MenuItemProductInfo";
            // nameof yields only the property name, so renaming a model property changes the
            // column this step creates in new databases but not in databases already past step 1.
            var idColumn = nameof(MenuItemProductInfo.Id);

            // DECIMAL(29,4) keeps four digits after the point and up to 25 before it;
            // NVARCHAR(4000) is the largest sized NVARCHAR SQL Server accepts.
            context.Execute($"CREATE TABLE {tableName} " +
                $"({idColumn} UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, " +
                $"{nameof(MenuItemProductInfo.RawProductId)} UNIQUEIDENTIFIER NOT NULL, " +
                $"{nameof(MenuItemProductInfo.RawProductArt)} NVARCHAR(4000), " +
                $"{nameof(MenuItemProductInfo.RawProductName)} NVARCHAR(4000) NOT NULL, " +
                $"{nameof(MenuItemProductInfo.MenuItemId)} UNIQUEIDENTIFIER NOT NULL, " +
                $"{nameof(MenuItemProductInfo.SizeId)} UNIQUEIDENTIFIER, " +
                $"{nameof(MenuItemProductInfo.Volume)} DECIMAL(29,4) NOT NULL, " +
                $"{nameof(MenuItemProductInfo.Comment)} NVARCHAR(4000), " +
                $"{nameof(MenuItemProductInfo.AlcoholProductType)} INT NOT NULL, " +
                $"{nameof(MenuItemProductInfo.IsUse)} BIT NOT NULL)");
        }
    }


	/// <summary>
	/// Adds Expiration as an Int column to the table created by step 1, so it depends on step 1
	/// having run.
	/// </summary>
	[MigrationNumberAttribute(2)]
	public class AddExpirationColumnInMenuItemProductInfoTableMigration : BaseMigration
	{
		public override void Execute(StorageDataContext context)
		{
			AddColumn(context, nameof(MenuItemProductInfo), nameof(MenuItemProductInfo.Expiration), SqlDbType.Int);
		}
	}

    /// <summary>
    /// Creates OpenForBottling; only Id, ProductId, ExciseStamp and Ean are NOT NULL, and the three
    /// volume columns accept NULL, unlike Volume in MenuItemProductInfo.
    /// </summary>
    [MigrationNumberAttribute(3)]
    public class CreateOpenForBottlingTableMigration : BaseMigration
    {
        public override void Execute(StorageDataContext context)
        {
            var tableName = "OpenForBottling";

            context.Execute($"CREATE TABLE {tableName} " +
                $"({nameof(OpenForBottling.Id)} UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, " +
                $"{nameof(OpenForBottling.ProductId)} UNIQUEIDENTIFIER NOT NULL, " +
                $"{nameof(OpenForBottling.Name)} NVARCHAR(4000), " +
                $"{nameof(OpenForBottling.ExciseStamp)} NVARCHAR(4000) NOT NULL, " +
                $"{nameof(OpenForBottling.Ean)} NVARCHAR(4000) NOT NULL, " +
                $"{nameof(OpenForBottling.OpeningDate)} DATETIME, " +
                $"{nameof(OpenForBottling.Volume)} DECIMAL(29,4), " +
                $"{nameof(OpenForBottling.CocktailsVolume)} DECIMAL(29,4), " +
                $"{nameof(OpenForBottling.VolumeInClosedOrder)} DECIMAL(29,4))");
        }
    }

    /// <summary>
    /// Changes Ean, created NOT NULL in step 3, to NVARCHAR(4000) NULL.
    /// </summary>
    [MigrationNumberAttribute(4)]
    public class SetEanColumnCanBeNullInOpenForBottlingTableMigration : BaseMigration
    {
        public override void Execute(StorageDataContext context)
        {
            AlterColumn(context, nameof(OpenForBottling), nameof(OpenForBottling.Ean), "NVARCHAR(4000) NULL");
        }
    }

    /// <summary>
    /// Creates CommonMarkSale; every column is NOT NULL except DocumentId, which is declared NULL.
    /// </summary>
    [MigrationNumberAttribute(5)]
    public class CreateCommonMarkSaleTableMigration : BaseMigration
    {
        public override void Execute(StorageDataContext context)
        {
            var tableName = "CommonMarkSale";
            var idColumn = nameof(CommonMarkSale.Id);

            context.Execute($"CREATE TABLE {tableName} " +
                $"({idColumn} UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, " +
                $"{nameof(CommonMarkSale.Gtin)} NVARCHAR(4000) NOT NULL, " +
                $"{nameof(CommonMarkSale.ProductId)} UNIQUEIDENTIFIER NOT NULL, " +
                $"{nameof(CommonMarkSale.Amount)} DECIMAL(29, 4) NOT NULL, " +
                $"{nameof(CommonMarkSale.SaleDateTime)} DATETIME NOT NULL, " +
                $"{nameof(CommonMarkSale.OrderId)} UNIQUEIDENTIFIER NOT NULL, " +
                $"{nameof(CommonMarkSale.ChequeNumber)} NVARCHAR(4000) NOT NULL, " +
                $"{nameof(CommonMarkSale.CafeSessionNumber)} NVARCHAR(4000) NOT NULL, " +
                $"{nameof(CommonMarkSale.ProductGroup)} NVARCHAR(4000) NOT NULL, " +
                $"{nameof(CommonMarkSale.DocumentId)} UNIQUEIDENTIFIER NULL)");
        }
    }

    /// <summary>
    /// Creates ChestnyZnakOsuDocument, whose ProductGroup is text, while step 7 stores ProductGroup
    /// as INT; RequestDateTime, DocumentId and ErrorDescription accept NULL.
    /// </summary>
    [MigrationNumberAttribute(6)]
	internal class CreateChestnyZnakOsuDocumentTableMigration : BaseMigration
	{
		public override void Execute(StorageDataContext context)
		{
			var tableName = "ChestnyZnakOsuDocument";
			var idColumn = nameof(ChestnyZnakOsuDocument.Id);

			context.Execute($"CREATE TABLE {tableName} " +
				$"({idColumn} UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, " +
				$"{nameof(ChestnyZnakOsuDocument.CreationDateTime)} DATETIME NOT NULL, " +
				$"{nameof(ChestnyZnakOsuDocument.RequestDateTime)} DATETIME, " +
				$"{nameof(ChestnyZnakOsuDocument.ProductGroup)} NVARCHAR(4000) NOT NULL, " +
				$"{nameof(ChestnyZnakOsuDocument.DocumentId)} UNIQUEIDENTIFIER, " +
				$"{nameof(ChestnyZnakOsuDocument.State)} INT NOT NULL, " +
				$"{nameof(ChestnyZnakOsuDocument.ErrorDescription)} NVARCHAR(4000))");
		}
	}

	/// <summary>
	/// Creates ChestnyZnakWithdrawalDocument; WithdrawalReason, ProductGroup and State are INT, and
	/// CommodityMarks and ErrorDescription start as NVARCHAR(4000) until steps 13 and 14 change
	/// them.
	/// </summary>
	[MigrationNumberAttribute(7)]
	public class CreateChestnyZnakWithdrawalDocumentTableMigration : BaseMigration
	{
		public override void Execute(StorageDataContext context)
		{
			var tableName = "ChestnyZnakWithdrawalDocument";
			var idColumn = nameof(ChestnyZnakWithdrawalDocument.Id);

			context.Execute($"CREATE TABLE {tableName} " +
				$"({idColumn} UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, " +
				$"{nameof(ChestnyZnakWithdrawalDocument.CreationDateTime)} DATETIME NOT NULL, " +
				$"{nameof(ChestnyZnakWithdrawalDocument.RequestDateTime)} DATETIME, " +
				$"{nameof(ChestnyZnakWithdrawalDocument.WithdrawalReason)} INT NOT NULL, " +
				$"{nameof(ChestnyZnakWithdrawalDocument.ProductGroup)} INT NOT NULL, " +
				$"{nameof(ChestnyZnakWithdrawalDocument.CommodityMarks)} NVARCHAR(4000) NOT NULL, " +
				$"{nameof(ChestnyZnakWithdrawalDocument.DocumentId)} UNIQUEIDENTIFIER, " +
				$"{nameof(ChestnyZnakWithdrawalDocument.State)} INT NOT NULL, " +
				$"{nameof(ChestnyZnakWithdrawalDocument.ErrorDescription)} NVARCHAR(4000))");
		}
	}

	/// <summary>
	/// Adds BaseDocumentId, a UniqueIdentifier column, to ChestnyZnakDocumentInfo, which must
	/// already exist when step 8 runs.
	/// </summary>
	[MigrationNumberAttribute(8)]
	public class AddBaseDocumentIdColumnInChestnyZnakDocumentInfoTableMigration : BaseMigration
	{
		public override void Execute(StorageDataContext context)
		{
			AddColumn(context, nameof(ChestnyZnakDocumentInfo), nameof(ChestnyZnakDocumentInfo.BaseDocumentId), SqlDbType.UniqueIdentifier);
		}
	}

	/// <summary>
	/// Makes ExpirationDateTime in ChestnyZnakDocumentInfo a DATETIME that accepts NULL.
	/// </summary>
	[MigrationNumberAttribute(9)]
	public class SetExpirationColumnCanBeNullChestnyZnakDocumentInfoTableMigration : BaseMigration
	{
		public override void Execute(StorageDataContext context)
		{
			AlterColumn(context, nameof(ChestnyZnakDocumentInfo), nameof(ChestnyZnakDocumentInfo.ExpirationDateTime), "DATETIME NULL");
		}
	}

    /// <summary>
    /// Creates OrderSaleData, where ClosedVolume and CocktailsVolume are INT, unlike the
    /// DECIMAL(29,4) volumes in OpenForBottling.
    /// </summary>
    [MigrationNumberAttribute(10)]
    public class CreateOrderSaleDataTableMigration : BaseMigration
    {
        public override void Execute(StorageDataContext context)
        {
            var tableName = "OrderSaleData";
            // nameof(CommonMarkSale.Id) evaluates to the plain string "Id", so the key column is
            // named Id exactly as with OrderSaleData.Id.
            var idColumn = nameof(CommonMarkSale.Id);

            context.Execute($"CREATE TABLE {tableName} " +
                $"({idColumn} UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, " +
                $"{nameof(OrderSaleData.ProductId)} UNIQUEIDENTIFIER NOT NULL, " +
                $"{nameof(OrderSaleData.MenuItemId)} UNIQUEIDENTIFIER NOT NULL, " +
                $"{nameof(OrderSaleData.OrderId)} UNIQUEIDENTIFIER NOT NULL, " +
                $"{nameof(OrderSaleData.ExciseStamp)} NVARCHAR(4000) NOT NULL, " +
                $"{nameof(OrderSaleData.ChequeDate)} DATETIME, " +
                $"{nameof(OrderSaleData.ClosedVolume)} INT NOT NULL, " +
                $"{nameof(OrderSaleData.CocktailsVolume)} INT NOT NULL)");
        }
    }

	/// <summary>
	/// Adds ConnectToTapDocumentId, a UniqueIdentifier column, to the withdrawal table from step 7.
	/// </summary>
	[MigrationNumberAttribute(11)]
	public class AddConnectToTapDocumentIdColumnInChestnyZnakWithdrawalDocumentTableMigration : BaseMigration
	{
		public override void Execute(StorageDataContext context)
		{
			AddColumn(context, nameof(ChestnyZnakWithdrawalDocument), nameof(ChestnyZnakWithdrawalDocument.ConnectToTapDocumentId), SqlDbType.UniqueIdentifier);
		}
	}

    /// <summary>
    /// Adds IsActiveInUtm as a Bit column to OpenForBottling, passing the string "1" as the extra
    /// AddColumn argument.
    /// </summary>
    [MigrationNumberAttribute(12)]
    public class AddIsActiveInUtmColumnInOpenForBottlingTableMigration : BaseMigration
    {
        public override void Execute(StorageDataContext context)
        {
            AddColumn(context, nameof(OpenForBottling), nameof(OpenForBottling.IsActiveInUtm), SqlDbType.Bit, "1");
        }
    }

    /// <summary>
    /// Changes ErrorDescription in ChestnyZnakWithdrawalDocument to NTEXT, which has no
    /// 4000-character size cap.
    /// </summary>
    [MigrationNumberAttribute(13)]
    public class ChangeErrorDescriptionColumnTypeToNtextInChestnyZnakWithdrawalDocumentTableMigration : BaseMigration
    {
        public override void Execute(StorageDataContext context)
        {
            AlterColumn(context, nameof(ChestnyZnakWithdrawalDocument), nameof(ChestnyZnakWithdrawalDocument.ErrorDescription), "NTEXT");
        }
    }

    /// <summary>
    /// Changes CommodityMarks in the same table to NTEXT, removing the NVARCHAR(4000) length cap
    /// set in step 7.
    /// </summary>
    [MigrationNumberAttribute(14)]
    public class ChangeCommodityMarksColumnTypeToNtextInChestnyZnakWithdrawalDocumentTableMigration : BaseMigration
    {
        public override void Execute(StorageDataContext context)
        {
            AlterColumn(context, nameof(ChestnyZnakWithdrawalDocument), nameof(ChestnyZnakWithdrawalDocument.CommodityMarks), "NTEXT");
        }
    }

    /// <summary>
    /// Adds IsSentToServer as a Bit column to OrderSaleData with "1" as the extra argument; step 24
    /// passes "0" for the column of the same name in OpenForBottling.
    /// </summary>
    [MigrationNumberAttribute(15)]
    public class AddIsSentToServerColumnInOrderSaleDataTableMigration : BaseMigration
    {
        public override void Execute(StorageDataContext context)
        {
            AddColumn(context, nameof(OrderSaleData), nameof(OrderSaleData.IsSentToServer), SqlDbType.Bit, "1");
        }
    }
    /// <summary>
    /// Adds IsActiveInFront as a Bit column to OpenForBottling with "1" as the extra argument.
    /// </summary>
    [MigrationNumberAttribute(16)]
    public class AddIsActiveInFrontActiveColumnInOpenForBottlingTableMigration : BaseMigration
    {
        public override void Execute(StorageDataContext context)
        {
            AddColumn(context, nameof(OpenForBottling), nameof(OpenForBottling.IsActiveInFront), SqlDbType.Bit, "1");
        }
    }
    /// <summary>
    /// Repeats the AddColumn call of step 12 for IsActiveInUtm under its own number, so a database
    /// starting below 12 runs both calls.
    /// </summary>
    [MigrationNumberAttribute(17)]
    public class DublicateMigration12: BaseMigration
    {
        public override void Execute(StorageDataContext context)
        {
            AddColumn(context, nameof(OpenForBottling), nameof(OpenForBottling.IsActiveInUtm), SqlDbType.Bit, "1");
        }
    }

    /// <summary>
    /// Adds LastOperationDate, a DateTime column, to OpenForBottling.
    /// </summary>
    [MigrationNumberAttribute(18)]
    public class CreateLastOperationDateColumnInOpenForBottlingTableMigration : BaseMigration
    {
        public override void Execute(StorageDataContext context)
        {
            AddColumn(context, nameof(OpenForBottling), nameof(OpenForBottling.LastOperationDate), SqlDbType.DateTime);
        }
    }

    /// <summary>
    /// Adds CashRegisterId, a UniqueIdentifier column, to OrderSaleData.
    /// </summary>
    [MigrationNumberAttribute(19)]
    public class AddCashRegisterIdColumnInOrderSaleDataTableMigration : BaseMigration
    {
        public override void Execute(StorageDataContext context)
        {
            AddColumn(context, nameof(OrderSaleData), nameof(OrderSaleData.CashRegisterId), SqlDbType.UniqueIdentifier);
        }
    }

    /// <summary>
    /// Creates LocalReturnVolume with three NOT NULL columns; CocktailsVolume is INT as in
    /// OrderSaleData.
    /// </summary>
    [MigrationNumberAttribute(20)]
    public class CreateLocalReturnVolumeDataTableMigration : BaseMigration
    {
        public override void Execute(StorageDataContext context)
        {
            var tableName = "LocalReturnVolume";
            var idColumn = nameof(LocalReturnVolume.Id);

            context.Execute($"CREATE TABLE {tableName} " +
                $"({idColumn} UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, " +
                $"{nameof(LocalReturnVolume.ProductId)} UNIQUEIDENTIFIER NOT NULL, " +
                $"{nameof(LocalReturnVolume.CocktailsVolume)} INT NOT NULL)");
        }
    }

	/// <summary>
	/// Adds EgaisSendState as an Int column to ChestnyZnakDocumentInfo, with "3" as the extra
	/// AddColumn argument.
	/// </summary>
	[MigrationNumberAttribute(21)]
	public class AddEgaisSendStateInChestnyZnakDocumentInfoTableMigration : BaseMigration
	{
		public override void Execute(StorageDataContext context)
		{
			AddColumn(context, nameof(ChestnyZnakDocumentInfo), nameof(ChestnyZnakDocumentInfo.EgaisSendState), SqlDbType.Int, "3");
		}
	}

	/// <summary>
	/// Adds Volume to ChestnyZnakDocumentInfo as SqlDbType.Decimal; unlike the CREATE TABLE steps,
	/// no precision or scale is given here.
	/// </summary>
	[MigrationNumberAttribute(22)]
	public class AddVolumeInChestnyZnakDocumentInfoTableMigration : BaseMigration
	{
		public override void Execute(StorageDataContext context)
		{
			AddColumn(context, nameof(ChestnyZnakDocumentInfo), nameof(ChestnyZnakDocumentInfo.Volume), SqlDbType.Decimal);
		}
	}

	/// <summary>
	/// Creates PackedBeerMarkSale; every column is NOT NULL, including EgaisSendState, which is INT
	/// as in step 21.
	/// </summary>
	[MigrationNumberAttribute(23)]
	public class CreatePackedBeerMarkSaleTableMigration : BaseMigration
	{
		public override void Execute(StorageDataContext context)
		{
			var tableName = "PackedBeerMarkSale";
			var idColumn = nameof(PackedBeerMarkSale.Id);

			context.Execute($"CREATE TABLE {tableName} " +
				$"({idColumn} UNIQUEIDENTIFIER PRIMARY KEY NOT NULL, " +
				$"{nameof(PackedBeerMarkSale.ProductId)} UNIQUEIDENTIFIER NOT NULL, " +
				$"{nameof(PackedBeerMarkSale.SaleDateTime)} DATETIME NOT NULL, " +
				$"{nameof(PackedBeerMarkSale.OrderId)} UNIQUEIDENTIFIER NOT NULL, " +
				$"{nameof(PackedBeerMarkSale.CafeSessionNumber)} NVARCHAR(4000) NOT NULL, " +
				$"{nameof(PackedBeerMarkSale.EgaisSendState)} INT NOT NULL)");
		}
	}

	/// <summary>
	/// Adds IsSentToServer to OpenForBottling as a Bit column with "0" as the extra argument, while
	/// step 15 passes "1" for OrderSaleData.
	/// </summary>
	[MigrationNumberAttribute(24)]
	internal class AddIsSentToServerColumnInOpenForBottlingTableMigration : BaseMigration
	{
		public override void Execute(StorageDataContext context)
		{
			AddColumn(context, nameof(OpenForBottling), nameof(OpenForBottling.IsSentToServer), SqlDbType.Bit, "0");
		}
	}
}
