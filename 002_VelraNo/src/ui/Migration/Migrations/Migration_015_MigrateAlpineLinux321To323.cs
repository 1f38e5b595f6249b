/*
 * Builds the migration from schema version 15 to 16 as one transactional data step. The step runs
 * a single non-query command with a version parameter and a name parameter. Those parameters carry
 * the same daa.eqy values that the 14-to-15 migration uses as its old version and old service. The
 * number of affected rows is logged and included in the Success message.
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
    /// Migration to migrate Alpine Linux service from version 3.21.0 to 3.23.0
    /// </summary>
    public class Migration_015
    {
        public static IMigration Create()
        {
            return MigrationBuilder
                .Create()
                .WithId(daa.eqy.BGu())
                .IntroducedIn(daa.eqy.BhO())
                .WithSchemaVersion(15, 16)
                .WithName(daa.eqy.Bho())
                .WithDescription(daa.eqy.BhP())
                .WithAuthor(daa.eqy.BGE())
                .AddStep<Steps.DataMigrationStep>(daa.eqy.Bhp())
                    .WithName(daa.eqy.BhQ())
                    .WithDescription(daa.eqy.Bhq())
                    .WithProperty(d => d.CustomDataProcessor, context =>
                    {
                        try
                        {
                            var connection = context.DatabaseConnection;
                            if (connection.State != ConnectionState.Open)
                            {
                                connection.Open();
                            }

                            // The variable is assigned only from ExecuteNonQuery inside the block
                            // below. The catch path never reads it.
                            int migratedCount;

                            using (var command = connection.CreateCommand())
                            {
                                command.CommandText = daa.eqy.cKv();

                                // The version parameter is added before the name parameter. Their
                                // names, BOQ and BIe, are the same ones the earlier migrations use
                                // for the old version and the service name.
                                var versionParam = command.CreateParameter();
                                versionParam.ParameterName = daa.eqy.BOQ();
                                versionParam.Value = daa.eqy.aPG();
                                command.Parameters.Add(versionParam);

                                var nameParam = command.CreateParameter();
                                nameParam.ParameterName = daa.eqy.BIe();
                                nameParam.Value = daa.eqy.aPH();
                                command.Parameters.Add(nameParam);

                                // The affected-row count becomes the result directly. Zero, for
                                // example on a rerun where nothing matches, still leads to
                                // Success.
                                migratedCount = command.ExecuteNonQuery();
                            }

                            context.Logger.LogInformation(daa.eqy.cKW() + $"{migratedCount}" + daa.eqy.Cvd(), Array.Empty<object>());
                            // Example: if the command updates three rows, the log and the result
                            // both report 3, and a run that matches nothing reports 0.
                            return Task.FromResult(MigrationStepResult.Success(daa.eqy.cKw() + $"{migratedCount}" + daa.eqy.cKX()));
                        }
                        catch (Exception ex)
                        {
                            context.Logger.LogError(ex, daa.eqy.cKx(), Array.Empty<object>());
                            return Task.FromResult(MigrationStepResult.Failure(daa.eqy.cKY() + ex.Message, ex));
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
