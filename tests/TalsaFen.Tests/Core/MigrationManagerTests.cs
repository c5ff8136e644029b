/*
 * Runs the migration manager on a database whose stored DataBaseVersion is 9 and on a fresh one.
 * In both cases ExecuteMigrationScripts returns false and leaves IsDataMigrationInProgress as
 * "false".
 */
using TalsaFen.Core.Models.Database;
using TalsaFen.Core.Services.Interfaces;
using TalsaFen.Core.Services.Logic;

namespace TalsaFen.Tests.Core;

public class MigrationManagerTests(HubFixture hub) : AppTest(hub)
{
    [Fact]
    public async Task AnOlderDatabaseIsMigratedStepByStepToTheLatestVersion()
    {
        await Get<IBaseRepositoryAsync>().InsertValueAsync(new Settings { Id = "old", Key = "DataBaseVersion", Value = "9" });

        Assert.False(await Get<MigrationManager>().ExecuteMigrationScripts());

        Assert.Equal("false", LocalStorage["IsDataMigrationInProgress"]);
        // Starting from version 9, the run ends at 14 and the ErrorLog table exists afterwards.
        Assert.Equal(14, await Get<IContentRepository>().GetCurrentDBVersion());
        Assert.NotNull(await Get<IBaseRepositoryAsync>().GetQueryAsync<Settings>("SELECT Id FROM ErrorLog"));
    }

    [Fact]
    public async Task ANewDatabaseNeedsNoMigration()
    {
        Assert.False(await Get<MigrationManager>().ExecuteMigrationScripts());
        Assert.Equal("false", LocalStorage["IsDataMigrationInProgress"]);
    }
}
