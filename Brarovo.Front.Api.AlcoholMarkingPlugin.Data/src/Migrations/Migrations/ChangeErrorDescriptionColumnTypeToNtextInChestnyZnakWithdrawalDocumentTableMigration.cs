/*
 * Changes ErrorDescription in ChestnyZnakWithdrawalDocument, created as NVARCHAR(4000), to NTEXT
 * by passing the literal type text to AlterColumn. The runner runs it just before the matching
 * CommodityMarks change.
 */
using LinqToDB.Data;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
    public class ChangeErrorDescriptionColumnTypeToNtextInChestnyZnakWithdrawalDocumentTableMigration : BaseMigration
    {
        public ChangeErrorDescriptionColumnTypeToNtextInChestnyZnakWithdrawalDocumentTableMigration(ILogAlcoholMarkingPlugin log) : base(log)
        { }

        public override void Execute(StorageDataContext context)
        {
            AlterColumn(context, "ChestnyZnakWithdrawalDocument", "ErrorDescription", "NTEXT");
        }
    }
}
