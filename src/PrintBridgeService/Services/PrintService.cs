/*
 * Prints HTML by writing it to a uniquely named temp file, converting that file to PDF with a
 * wkhtmltopdf executable from the application folder, and then sending the PDF to the named
 * printer with a SumatraPDF executable from the same folder. Each external process is awaited
 * before the next step starts, so the PDF exists before printing begins and both files stay in
 * place until printing ends. Any exception is written to the console and rethrown, and the finally
 * block deletes both temp files whether or not a step failed.
 */
using System.Diagnostics;

namespace PrintBridgeService.Services
{
    public class PrintService : IPrintService
    {
        public void PrintHtml(bool labelPrinter, string html, string printerName)
        {
            string outputPdfPath = string.Empty;
            string tempHtmlPath = string.Empty;

            try
            {
                // maak tijdelijke bestandsnamen
                outputPdfPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".pdf");
                tempHtmlPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".html");

                // schrijf HTML naar bestand
                File.WriteAllText(tempHtmlPath, html, System.Text.Encoding.UTF8);

                // 1) Gebruik relatief pad (zelfde map als je EXE):
                string wkhtmltopdfPath = Path.Combine(AppContext.BaseDirectory, "wkhtmltopdf.exe");

                // Label mode fixes the page at 29 mm wide by 90 mm high; both modes set all four
                // margins to zero.
                string pageOptions = labelPrinter
                    ? "--page-width 29mm --page-height 90mm --margin-top 0 --margin-right 0 --margin-bottom 0 --margin-left 0"
                    : "--margin-top 0 --margin-right 0 --margin-bottom 0 --margin-left 0";

                // Both paths are quoted because the temp folder may contain spaces; the HTML file
                // is the input and the PDF file is the output.
                string arguments = $"{pageOptions} \"{tempHtmlPath}\" \"{outputPdfPath}\"";

                // 2) Voer wkhtmltopdf uit
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = wkhtmltopdfPath,
                    Arguments = arguments,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                };

                using (var process = Process.Start(processStartInfo))
                {
                    process?.WaitForExit();
                }

                // 3) Print de PDF met SumatraPDF:
                string sumatraPath = Path.Combine(AppContext.BaseDirectory, "SumatraPDF.exe");

                var processStartInfoSumatra = new ProcessStartInfo
                {
                    FileName = sumatraPath,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                };
                // ArgumentList passes each item as a separate argument, so a printer name
                // containing spaces needs no manual quoting; a null name becomes an empty
                // argument.
                processStartInfoSumatra.ArgumentList.Add("-print-to");
                processStartInfoSumatra.ArgumentList.Add(printerName ?? string.Empty);
                processStartInfoSumatra.ArgumentList.Add(outputPdfPath);

                using (var printProcess = Process.Start(processStartInfoSumatra))
                {
                    printProcess?.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[PrintHtml] Fout: " + ex.Message);
                throw;
            }
            finally
            {
                // Opruimen
                try
                {
                    if (File.Exists(outputPdfPath))
                        File.Delete(outputPdfPath);
                    if (File.Exists(tempHtmlPath))
                        File.Delete(tempHtmlPath);
                }
                catch
                {
                    // eventuele opruimfout niet verder behandelen
                }
            }
        }
    }
}
