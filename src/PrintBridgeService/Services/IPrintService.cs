/*
 * Contract for printing HTML to a named printer, optionally as a label.
 */
namespace PrintBridgeService.Services
{
    public interface IPrintService
    {
        void PrintHtml(bool labelPrinter, string html, string printerName);
    }
}
