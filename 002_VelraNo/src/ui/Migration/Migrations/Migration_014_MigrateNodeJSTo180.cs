/*
 * Builds the migration from schema version 14 to 15 as one transactional data step. It follows the
 * same pattern as the 13-to-14 migration, but with a single row. A count query keyed only on the
 * old service name decides between inserting the row and logging that it already exists. There is
 * no update branch here, so an existing record is never changed. The insert uses the same command
 * text and the same fourteen parameter names as the previous migration. The returned message
 * carries how many rows were inserted.
 */
using VelraNo.Migration.Builders;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;
using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace VelraNo.Migration.Migrations
{
    /// <summary>
    /// Migration to consolidate NodeJS services into unified descriptor and migrate to NodeJS 18.0.0
    /// </summary>
    public class Migration_014
    {
        public static IMigration Create()
        {
            // The step settings match the 13-to-14 migration: idempotent, with a transaction, no
            // rollback and two retries.
            return MigrationBuilder
                .Create()
                .WithId(daa.eqy.BGt())
                .IntroducedIn(daa.eqy.BhL())
                .WithSchemaVersion(14, 15)
                .WithName(daa.eqy.Bhl())
                .WithDescription(daa.eqy.BhM())
                .WithAuthor(daa.eqy.BGE())
                .AddStep<Steps.DataMigrationStep>(daa.eqy.Bhm())
                    .WithName(daa.eqy.BhN())
                    .WithDescription(daa.eqy.Bhn())
                    .WithProperty(d => d.CustomDataProcessor, context =>
                    {
                        try
                        {
                            var connection = context.DatabaseConnection;
                            if (connection.State != ConnectionState.Open)
                            {
                                connection.Open();
                            }

                            // The single row has isDefault true, symlinkPriority 1 and oldPriority
                            // 41000. Its oldService and oldVersion values are the same daa.eqy
                            // values that the 15-to-16 migration binds in its update.
                            var migrations = new[]
                            {
                                (
                                    oldService: daa.eqy.aPH(),
                                    oldVersion: daa.eqy.aPG(),
                                    newService: daa.eqy.aYm(),
                                    newVersion: daa.eqy.bcg(),
                                    newPath: daa.eqy.XD(),
                                    isDefault: true,
                                    symlinkPriority: 1,
                                    oldPriority: 41000
                                ),
                            };

                            int migratedCount = 0;

                            foreach (var migration in migrations)
                            {
                                // Check if service already exists
                                bool newServiceExists = false;

                                // Unlike the 13-to-14 check, this query binds only the service
                                // name. Any stored record for that name therefore blocks the
                                // insert, whatever its path is.
                                using (var checkCommand = connection.CreateCommand())
                                {
                                    checkCommand.CommandText = daa.eqy.cKs();

                                    var nameParam1 = checkCommand.CreateParameter();
                                    nameParam1.ParameterName = daa.eqy.BIe();
                                    nameParam1.Value = migration.oldService;
                                    checkCommand.Parameters.Add(nameParam1);

                                    // A count above zero sends the row to the log-only branch.
                                    // Zero leads to the insert.
                                    newServiceExists = Convert.ToInt32(checkCommand.ExecuteScalar()) > 0;
                                }

                                // The insert builds its parameters in the same way as the 13-to-14
                                // migration, so the names and the order of values have to stay in
                                // step with the command text from daa.eqy.cKH().
                                if (!newServiceExists)
                                {
                                    // Create new unified service instance
                                    using (var command = connection.CreateCommand())
                                    {
                                        command.CommandText = daa.eqy.cKH();

                                        // isDefault true is bound as 1. The new version value
                                        // fills two parameters, and the fixed 0, 0 and 1 values
                                        // are the same as in the previous migration.
                                        var parameters = new[]
                                        {
                                            (daa.eqy.BIe(), (object)migration.oldService),
                                            (daa.eqy.BOQ(), (object)migration.oldVersion),
                                            (daa.eqy.BOd(), (object)migration.newService),
                                            (daa.eqy.BOx(), (object)migration.newVersion),
                                            (daa.eqy.BOY(), (object)migration.newVersion),
                                            (daa.eqy.BOv(), (object)migration.newPath),
                                            (daa.eqy.BOZ(), (object)0),
                                            (daa.eqy.BOy(), (object)0),
                                            (daa.eqy.BOz(), (object)migration.symlinkPriority),
                                            (daa.eqy.BoA(), (object)(migration.isDefault ? 1 : 0)),
                                            (daa.eqy.Boa(), (object)daa.eqy.BbA()),
                                            (daa.eqy.BoB(), (object)migration.oldPriority),
                                            (daa.eqy.Bob(), (object)daa.eqy.aUR()),
                                            (daa.eqy.BoC(), (object)1)
                                        };

                                        foreach (var (paramName, paramValue) in parameters)
                                        {
                                            var param = command.CreateParameter();
                                            param.ParameterName = paramName;
                                            param.Value = paramValue;
                                            command.Parameters.Add(param);
                                        }

                                        // Affected rows are not checked. Every insert that does
                                        // not throw counts as migrated.
                                        command.ExecuteNonQuery();
                                        context.Logger.LogInformation(daa.eqy.cKo() + $"{migration.oldVersion}" + daa.eqy.aee() + $"{migration.newVersion}" + daa.eqy.aeF(), Array.Empty<object>());
                                        migratedCount++;
                                    }
                                }
                                else
                                {
                                    // An existing record is only logged. Nothing on this path is
                                    // changed.
                                    context.Logger.LogInformation(migration.oldVersion + daa.eqy.cKT(), Array.Empty<object>());
                                }
                            }

                            context.Logger.LogInformation(daa.eqy.cKt() + $"{migratedCount}" + daa.eqy.cKl(), Array.Empty<object>());
                            // Example: on a first run, the single row is inserted and
                            // migratedCount is 1. A rerun finds the record, and migratedCount is
                            // 0. Both runs return Success.
                            return Task.FromResult(MigrationStepResult.Success(daa.eqy.cKM() + $"{migratedCount}" + daa.eqy.cKU()));
                        }
                        catch (Exception ex)
                        {
                            context.Logger.LogError(ex, daa.eqy.cKu(), Array.Empty<object>());
                            // Errors are logged and returned as a Failure result wrapped in a
                            // completed Task, not thrown.
                            return Task.FromResult(MigrationStepResult.Failure(daa.eqy.cKV() + ex.Message, ex));
                        }
                    })
                    .IsIdempotent()
                    .SupportsRollback(false)  // Rollback not feasible
                    .RequiresTransaction(true)
                    .WithMaxRetries(2)
                .Done()
                .Build();
        }
    }
}
