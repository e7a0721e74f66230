/*
 * Request body carrying the HTML to print, empty by default.
 */
namespace SolraVia.PrintBridgeService.Model
{
    public class PrintRequestModel
    {
        public string Html { get; set; } = string.Empty;
    }
}
