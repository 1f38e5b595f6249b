/*
 * Builds the migration from schema version 12 to 13 as a single data step. The step reads (name,
 * version) string pairs from one query, then calls ShimManager.RegenerateShimsForService for each
 * pair in turn and logs the count each call returns. All rows are collected into a list before the
 * loop, so the reader is disposed before any regeneration is awaited. A failure for one pair is
 * logged as a warning and counted as skipped, and the loop carries on. Any other failure is turned
 * into a Failure result instead of being thrown. The step is configured with no transaction, no
 * rollback and two retries.
 */
using VelraNo.Migration.Builders;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;
using System;
using System.Collections.Generic;
using System.Data;
using VelraNo.Helpers;
using Microsoft.Extensions.Logging;

namespace VelraNo.Migration.Migrations
{
    /// <summary>
    /// Migration to add metadata service shim support
    /// </summary>
    public class Migration_012
    {
        /// <summary>
        /// Each call builds a new migration through the builder chain. The calls between AddStep
        /// and Done() configure the one data step, and Build() then produces the IMigration.
        /// </summary>
        public static IMigration Create()
        {
            return MigrationBuilder
                .Create()
                .WithId(daa.eqy.BGr())
                .IntroducedIn(daa.eqy.aRd())
                .WithSchemaVersion(12, 13)
                .WithName(daa.eqy.Bhf())
                .WithDescription(daa.eqy.BhG())
                .WithAuthor(daa.eqy.BGE())
                .AddStep<Steps.DataMigrationStep>(daa.eqy.Bhg())
                    .WithName(daa.eqy.BhH())
                    .WithDescription(daa.eqy.Bhh())
                    .WithProperty(d => d.CustomDataProcessor, async context =>
                    {
                        try
                        {
                            var connection = context.DatabaseConnection;
                            // The connection is opened only when it is not already open, and it is
                            // never closed here, so it stays open for whatever supplied
                            // context.DatabaseConnection.
                            if (connection.State != ConnectionState.Open)
                            {
                                connection.Open();
                            }

                            var servicesWithMetadata = new List<(string name, string version)>();

                            // The command and its reader are disposed when this block ends, which
                            // happens before the regeneration loop below starts awaiting anything.
                            using (var command = connection.CreateCommand())
                            {
                                command.CommandText = daa.eqy.Dej();

                                using var reader = command.ExecuteReader();
                                while (reader.Read())
                                {
                                    // Columns 0 and 1 of each row are read as strings, so the
                                    // query has to return the name first and the version second.
                                    var serviceName = reader.GetString(0);
                                    var serviceVersion = reader.GetString(1);
                                    
                                    // A row is kept only when both values are non-empty. For
                                    // example, the rows (a, 1), (b, "") and (c, 2) produce a list
                                    // of two entries.
                                    if (!string.IsNullOrEmpty(serviceName) && !string.IsNullOrEmpty(serviceVersion))
                                    {
                                        servicesWithMetadata.Add((serviceName, serviceVersion));
                                    }
                                }
                            }

                            context.Logger.LogInformation(daa.eqy.DeK() + $"{servicesWithMetadata.Count}" + daa.eqy.Dek());

                            var regeneratedCount = 0;
                            var skippedCount = 0;

                            // Services are handled one at a time, and each regeneration is awaited
                            // before the next one starts. For example, with three pairs where the
                            // second call throws, regeneratedCount ends at 2 and skippedCount ends
                            // at 1.
                            foreach (var service in servicesWithMetadata)
                            {
                                try
                                {
                                    // Regenerate shims for this service
                                    var shimsGenerated = await ShimManager.RegenerateShimsForService(
                                        service.name,
                                        service.version
                                    );

                                    context.Logger.LogInformation(daa.eqy.DeL() + service.name + daa.eqy.pO() + service.version + daa.eqy.aee() + $"{shimsGenerated}" + daa.eqy.Del());
                                    regeneratedCount++;
                                }
                                catch (Exception ex)
                                {
                                    context.Logger.LogWarning(ex, daa.eqy.DeM() + service.name + daa.eqy.pO() + service.version, Array.Empty<object>());
                                    skippedCount++;
                                }
                            }

                            var resultMessage = daa.eqy.Dem() + $"{regeneratedCount}" + daa.eqy.DeN() + $"{skippedCount}" + daa.eqy.cKl();
                            context.Logger.LogInformation(resultMessage, Array.Empty<object>());

                            // The step reports Success even when every service was skipped. Only
                            // errors outside the per-service loop, such as the query or the
                            // connection failing, reach the Failure path.
                            return MigrationStepResult.Success(resultMessage);
                        }
                        catch (Exception ex)
                        {
                            // The outer catch returns the exception inside a Failure result
                            // instead of rethrowing it, so the caller sees the error as a step
                            // outcome.
                            context.Logger.LogError(ex, daa.eqy.Den(), Array.Empty<object>());
                            return MigrationStepResult.Failure(daa.eqy.DeO() + ex.Message, ex);
                        }
                    })
                    .IsIdempotent()
                    .SupportsRollback(false)
                    .RequiresTransaction(false)
                    .WithMaxRetries(2)
                .Done()
                .Build();
        }
    }
}
