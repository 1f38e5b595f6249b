/*
 * Builds the migration from schema version 13 to 14 as one transactional data step. The step walks
 * a fixed table of two service rows. For each row, a count query keyed on the old service name and
 * the new path decides what happens. If the count is zero, the row is inserted with fourteen bound
 * parameters. If it is not zero, only a row whose symlinkPriority is 1 gets an update command, and
 * any other row is just logged. Two counters track inserts and conversions, and they form the
 * returned message. The lambda runs synchronously and wraps its result in Task.FromResult.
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
    /// Migration to consolidate versioned services into flattened unified structure
    /// </summary>
    public class Migration_013
    {
        /// <summary>
        /// Create the migration instance
        /// </summary>
        /// <returns>Migration instance</returns>
        public static IMigration Create()
        {
            // This step is configured with a transaction, unlike the 12-to-13 migration, while
            // rollback stays off and retries are set to two.
            return MigrationBuilder
                .Create()
                .WithId(daa.eqy.BGs())
                .IntroducedIn(daa.eqy.BhI())
                .WithSchemaVersion(13, 14)
                .WithName(daa.eqy.Bhi())
                .WithDescription(daa.eqy.BhJ())
                .WithAuthor(daa.eqy.BGE())
                .AddStep<Steps.DataMigrationStep>(daa.eqy.Bhj())
                    .WithName(daa.eqy.BhK())
                    .WithDescription(daa.eqy.Bhk())
                    .WithProperty(d => d.CustomDataProcessor, context =>
                    {
                        try
                        {
                            var connection = context.DatabaseConnection;
                            if (connection.State != ConnectionState.Open)
                            {
                                connection.Open();
                            }

                            // Both rows share the same old service, the same new service and
                            // isDefault false. They differ in version, path, symlinkPriority (1
                            // and 0) and oldPriority (11000300 and 11000400). Only the
                            // symlinkPriority value decides whether an existing row is updated.
                            var migrations = new[]
                            {
                                (
                                    oldService: daa.eqy.aXJ(),
                                    oldVersion: daa.eqy.bEq(),
                                    newService: daa.eqy.bER(),
                                    newVersion: daa.eqy.bEr(),
                                    newPath: daa.eqy.XE(),
                                    isDefault: false,
                                    symlinkPriority: 1,
                                    oldPriority: 11000300
                                ),
                                (
                                    oldService: daa.eqy.aXJ(),
                                    oldVersion: daa.eqy.bES(),
                                    newService: daa.eqy.bER(),
                                    newVersion: daa.eqy.bEs(),
                                    newPath: daa.eqy.bET(),
                                    isDefault: false,
                                    symlinkPriority: 0,
                                    oldPriority: 11000400
                                ),
                            };

                            int migratedCount = 0;
                            int convertedCount = 0;

                            foreach (var migration in migrations)
                            {
                                // Check if service already exists
                                bool newServiceExists = false;

                                // The existence check binds the old service name and the new path,
                                // not the old version. A row is therefore treated as present when
                                // that name and path pair is already stored.
                                using (var checkCommand = connection.CreateCommand())
                                {
                                    checkCommand.CommandText = daa.eqy.cKg();

                                    var nameParam1 = checkCommand.CreateParameter();
                                    nameParam1.ParameterName = daa.eqy.BIe();
                                    nameParam1.Value = migration.oldService;
                                    checkCommand.Parameters.Add(nameParam1);

                                    var versionParam1 = checkCommand.CreateParameter();
                                    versionParam1.ParameterName = daa.eqy.BOv();
                                    versionParam1.Value = migration.newPath;
                                    checkCommand.Parameters.Add(versionParam1);

                                    // The scalar is converted to an int, and any count above zero
                                    // means the row exists. Zero routes the row to the insert
                                    // branch.
                                    newServiceExists = Convert.ToInt32(checkCommand.ExecuteScalar()) > 0;
                                }

                                if (!newServiceExists)
                                {
                                    // Create new unified service instance
                                    using (var command = connection.CreateCommand())
                                    {
                                        command.CommandText = daa.eqy.cKH();

                                        // migration.newVersion is bound under two different
                                        // parameter names. Two parameters are fixed at 0, one is
                                        // fixed at 1, and isDefault is turned into 1 or 0. Each
                                        // name has to match a placeholder in the command text from
                                        // daa.eqy.cKH().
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

                                        // Every pair becomes a parameter created by the command
                                        // itself and is added in array order.
                                        foreach (var (paramName, paramValue) in parameters)
                                        {
                                            var param = command.CreateParameter();
                                            param.ParameterName = paramName;
                                            param.Value = paramValue;
                                            command.Parameters.Add(param);
                                        }

                                        // The count of affected rows is not checked, so
                                        // migratedCount goes up by one for every insert that does
                                        // not throw.
                                        command.ExecuteNonQuery();
                                        context.Logger.LogInformation(daa.eqy.cKo() + $"{migration.oldVersion}" + daa.eqy.aee() + $"{migration.newVersion}" + daa.eqy.aeF(), Array.Empty<object>());
                                        migratedCount++;
                                    }
                                }
                                else
                                {
                                    // Update existing service to match new structure
                                    if (migration.symlinkPriority == 1)
                                    {
                                        // This update runs only for the symlinkPriority 1 row that
                                        // already exists, and it binds the same name and path pair
                                        // that the existence check used.
                                        using (var command = connection.CreateCommand())
                                        {
                                            command.CommandText = daa.eqy.cKr();

                                            var existsParam = command.CreateParameter();
                                            existsParam.ParameterName = daa.eqy.BIe();
                                            existsParam.Value = migration.oldService;
                                            command.Parameters.Add(existsParam);

                                            var checkVersionParam = command.CreateParameter();
                                            checkVersionParam.ParameterName = daa.eqy.BOv();
                                            checkVersionParam.Value = migration.newPath;
                                            command.Parameters.Add(checkVersionParam);

                                            // Only a positive number of affected rows counts as a
                                            // conversion. An update that matches nothing is logged
                                            // and does not change any counter.
                                            if (command.ExecuteNonQuery() > 0)
                                            {
                                                context.Logger.LogInformation(daa.eqy.cKP() + migration.oldVersion + daa.eqy.cKJ(), Array.Empty<object>());
                                                convertedCount++;
                                            }
                                            else
                                            {
                                                context.Logger.LogInformation(migration.oldVersion + daa.eqy.cKK(), Array.Empty<object>());
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // An existing row with symlinkPriority 0 is left
                                        // untouched, and the only effect is this log line.
                                        context.Logger.LogInformation(migration.oldVersion + daa.eqy.cKS(), Array.Empty<object>());
                                    }
                                }
                            }

                            // Example: on a first run, neither row exists, which gives 2 migrated
                            // and 0 converted. On a rerun, both rows exist, which gives 0 migrated
                            // and either 0 or 1 converted, depending on whether the update touches
                            // any rows.
                            context.Logger.LogInformation(daa.eqy.cKp() + $"{migratedCount}" + daa.eqy.cKL() + $"{convertedCount}" + daa.eqy.cKl(), Array.Empty<object>());
                            var resultMessage = daa.eqy.cKM() + $"{migratedCount}" + daa.eqy.cKQ() + $"{convertedCount}" + daa.eqy.cKN();
                            return Task.FromResult(MigrationStepResult.Success(resultMessage));
                        }
                        catch (Exception ex)
                        {
                            context.Logger.LogError(ex, daa.eqy.cKq(), Array.Empty<object>());
                            // As in the success path, the failure is wrapped in a completed Task
                            // instead of being thrown from the lambda.
                            return Task.FromResult(MigrationStepResult.Failure(daa.eqy.cKR() + ex.Message, ex));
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
