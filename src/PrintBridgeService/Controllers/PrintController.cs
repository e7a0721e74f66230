/*
 * Exposes HTTP endpoints under the print route that take an HTML body and pass it to the injected
 * print service, either with label page options or with the default page size. Each action first
 * checks that the connection came from the local machine and answers 403 otherwise, so only
 * callers on the same host reach the printing code. The print call runs synchronously, so the 200
 * response is sent only after the service returns, and an exception from the service propagates
 * out of the action.
 */
using SolraVia.PrintBridgeService.Model;
using Microsoft.AspNetCore.Mvc;
using PrintBridgeService.Services;
using System.Net;

namespace PrintBridgeService.Controllers
{
    [ApiController]
    [Route("print")]
    public class PrintController : ControllerBase
    {
        private readonly IPrintService _printService;

        public PrintController(IPrintService printService)
        {
            _printService = printService;
        }

        [HttpGet("health")]
        [ProducesResponseType(typeof(object), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status403Forbidden)]
        public IActionResult GetHealth()
        {
            if (!IsLocalRequest())
                return StatusCode(StatusCodes.Status403Forbidden);

            return Ok(new { Status = "Healthy", Timestamp = DateTime.UtcNow });
        }

        [HttpPost("label/{printerName}")]
        public IActionResult PrintLabel(string printerName, [FromBody] PrintRequestModel data)
        {
            if (!IsLocalRequest())
                return StatusCode(StatusCodes.Status403Forbidden);

            // Passing true makes the service use its fixed label page size instead of the default
            // page.
            _printService.PrintHtml(true, data.Html, printerName);
            return Ok();
        }

        [HttpPost("{printerName}")]
        public IActionResult Print(string printerName, [FromBody] PrintRequestModel data)
        {
            if (!IsLocalRequest())
                return StatusCode(StatusCodes.Status403Forbidden);

            // Passing false keeps the converter's default page size with zero margins.
            _printService.PrintHtml(false, data.Html, printerName);
            return Ok();
        }

        /// <summary>
        /// A request with no known remote address counts as non-local and is refused.
        /// </summary>
        private bool IsLocalRequest()
        {
            var remoteIp = HttpContext.Connection.RemoteIpAddress;
            if (remoteIp == null) return false;
            // Loopback IPv4 (127.0.0.1)
            if (IPAddress.IsLoopback(remoteIp)) return true;
            // Loopback IPv6 (::1)
            if (remoteIp.Equals(IPAddress.IPv6Loopback)) return true;

            return false;
        }
    }
}
