/*
 * Hosted background service that only logs a start message and completes at once; the web host
 * keeps the process running.
 */
namespace PrintBridgeService
{
    public class Worker : BackgroundService
    { 
        private readonly ILogger<Worker> _logger; 
 
        public Worker(ILogger<Worker> logger) 
        { 
            _logger = logger; 
        } 
 
        protected override Task ExecuteAsync(CancellationToken stoppingToken) 
        {
            _logger.LogInformation("Service started.");
            return Task.CompletedTask;
        }
    }
}
