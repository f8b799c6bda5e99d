/*
 * Empty step numbered 0; the runner uses this type to locate the assembly holding the migrations.
 */
using System.Data.SqlClient;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Data.Migrations.Migrations
{
    [MigrationNumberAttribute(0)]
    public class MigrationTemplate : BaseMigration
    {
        public override void Execute(StorageDataContext context)
        {
        }
    }
}
