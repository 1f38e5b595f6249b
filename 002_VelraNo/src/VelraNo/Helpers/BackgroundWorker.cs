/*
 * Starts the enabled services when the host runs this hosted service, and stops them when the host
 * stops it. ExecuteAsync reads the enabled services from DatabaseHelper and awaits
 * ServiceManager.Instance.StartServiceAsync for each one in turn. StopAsync reads the list again
 * and stops each one the same way. In both passes the first failure ends the loop, is logged, and
 * is rethrown to the host.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using VelraNo.ServiceProcessManager;
using System.Threading;
using System.Threading.Tasks;

namespace VelraNo.Helpers
{
    public class BackgroundWorker : BackgroundService
    {
        private readonly ILogger<BackgroundWorker> _logger;

        public BackgroundWorker(ILogger<BackgroundWorker> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Runs one pass and returns after the loop, so the worker does not stay active once every
        /// start is done. Each start must finish before the next begins, which means one slow
        /// service delays all the services after it.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("BackgroundWorker is starting.");

            _logger.LogInformation("Time: {time}", DateTimeOffset.Now);

            try
            {
                _logger.LogInformation("Auto-start enabled services");

                var enabledServices = DatabaseHelper.GetAllEnabledService();
                // Start all enabled services in background via ServiceManager
                _logger.LogInformation($"=> [Auto Start] Services count: {enabledServices.Count()}");

                foreach (var service in enabledServices)
                {
                    _logger.LogInformation($"=> [Auto Start] ⏳ Starting {service}");
                    await ServiceManager.Instance.StartServiceAsync(service, false);
                    _logger.LogInformation($"=> [Auto Start] ✅ Starting {service} success.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogInformation($"=> [Auto Start] ❌ Error: {ex.Message}");
                // Rethrowing passes the failure on to the host. Services after the failing one are
                // not started.
                throw;
            }

            _logger.LogInformation("=> [Auto Start] ✅ Completed.");
        }

        /// <summary>
        /// The enabled list is read again at stop time, so services enabled or disabled since
        /// startup are handled by the database's current state.
        /// </summary>
        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("BackgroundWorker is stopping.");

            _logger.LogInformation("Time: {time}", DateTimeOffset.Now);

            try
            {
                _logger.LogInformation("Auto-start enabled services");

                var enabledServices = DatabaseHelper.GetAllEnabledService();
                // Stop all enabled services in background via ServiceManager
                _logger.LogInformation($"=> [Auto Start] Services count: {enabledServices.Count()}");

                foreach (var service in enabledServices)
                {
                    _logger.LogInformation($"=> [Auto Stop] ⏳ Stopping {service}");
                    await ServiceManager.Instance.StopServiceAsync(service, false);
                    _logger.LogInformation($"=> [Auto Stop] ✅ Stopping {service} success.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogInformation($"=> [Auto Start] ❌ Error: {ex.Message}");
                throw;
            }

            _logger.LogInformation("=> [Auto Start] ✅ Completed.");
        }
    }
}
