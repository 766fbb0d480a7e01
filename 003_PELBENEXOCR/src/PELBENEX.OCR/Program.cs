/*
 * Runs a time-limited batch OCR job, then records daily disk usage. Main first loads the external
 * configuration, then repeatedly asks DocumentBL for a batch of documents. For each one it builds
 * a PNG path from ImagesPath plus the folder HierarchyBL returns, runs Tesseract's Spanish model
 * on the image and stores the text. Text of a page that has a merge parent is appended to the
 * parent's OCRText, and the page row and its tag links are deleted; any other document gets its
 * own text updated. After the loop ends, normally or through an exception, a once-a-day size log
 * is written, and a warning email goes out when usage passes a configured percentage.
 */
using PELBENEX.BL;
using PELBENEX.DA;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Tesseract;

namespace PELBENEX.OCR
{
    /// <summary>
    /// Holds the two paths as static fields that Main fills once before the OCR loop starts.
    /// </summary>
    class Program
    {
        private static string ImagesPath;
        private static string TesseractDataPath; // Path to the 'tessdata' folder

        /// <summary>
        /// Sets exit code 1 only when the configuration cannot be loaded; later failures are
        /// written to the console and the process still ends normally.
        /// </summary>
        static void Main(string[] args)
        {
            // Configuración SIEMPRE desde archivo externo (PDIOCRConfiguration.data).
            if (!OcrConfig.LoadAndApply()) { Environment.ExitCode = 1; return; }
            // Read only after LoadAndApply has succeeded, since Main returns earlier when it
            // fails.
            ImagesPath = ConfigurationManager.AppSettings["ImagesPath"];
            // The tessdata folder must sit next to the executable and contain the "spa" model, or
            // the engine constructor throws into the outer catch.
            TesseractDataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tessdata");

            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] OCR Process Start!");
            var stopwatch = Stopwatch.StartNew();
            // A missing or non-numeric MinutesToRun falls back to 4 minutes.
            if (!int.TryParse(ConfigurationManager.AppSettings["MinutesToRun"], out int timeLimitMinutes))
            {
                timeLimitMinutes = 4; // Default if not specified
            }
            try
            {
                // Initialize the Tesseract OCR engine with the Spanish language model
                using (var ocrEngine = new TesseractEngine(TesseractDataPath, "spa", EngineMode.Default))
                {
                    // Both business objects are created once and reused for every batch and
                    // document of this run.
                    DocumentBL docBL = new DocumentBL();
                    HierarchyBL hierBL = new HierarchyBL();

                    // Loop to continuously process documents within the time limit
                    while (stopwatch.Elapsed.TotalMinutes < timeLimitMinutes)
                    {
                        // Get the next batch of documents to perform OCR
                        var documentsForOcr = docBL.GetDocumentsForOcr();
                        // An empty batch is the normal way the loop ends before the time limit.
                        if (!documentsForOcr.Any())
                        {
                            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] No more documents to OCR. Exiting.");
                            break; // Exit loop if no documents left to process
                        }

                        // Iterate through each document in the batch
                        foreach (var doc in documentsForOcr)
                        {
                            // Check time limit again before processing each document
                            if (stopwatch.Elapsed.TotalMinutes >= timeLimitMinutes)
                            {
                                // The limit is checked before each document starts, but a document
                                // already in progress always runs to completion, so a run can last
                                // somewhat longer than MinutesToRun.
                                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] Time limit reached. Stopping after current document.");
                                break;
                            }

                            // These start with defaults so the finally block below can always use
                            // them, even when path building throws before they are set.
                            string extractedText = "";
                            string imagePath = "";
                            // Stays true unless sending the text to a merge parent fails; it
                            // decides whether the image is kept for another attempt.
                            bool textSaved = true;

                            try
                            {
                                // Get the full path to the document's image file
                                string documentHierarchyPath = hierBL.GetHierarchyFilePath(doc.HierarchyId.Value);
                                // Construct the full image path; the image is expected as .png.
                                imagePath = Path.Combine(ImagesPath, documentHierarchyPath, $"{doc.Filename}.png");

                                // A missing image still reaches the finally block, so the document
                                // is stored with empty text instead of being skipped.
                                if (!File.Exists(imagePath))
                                {
                                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] Image file not found for Document ID {doc.Id}: {imagePath}");
                                    extractedText = ""; // Set to empty if image not found to mark as processed failed
                                    LogBL.AddLog("OCR FALLIDO", 0, doc.Id, $"Image file not found: {imagePath}");
                                }
                                else
                                {
                                    // Load the image using Tesseract's Pix format
                                    using (var img = Pix.LoadFromFile(imagePath))
                                    {
                                        // Perform OCR on the loaded image
                                        using (var page = ocrEngine.Process(img))
                                        {
                                            // Trim removes the leading and trailing whitespace and
                                            // line breaks Tesseract returns, so a blank page is
                                            // stored as an empty string.
                                            extractedText = page.GetText().Trim();
                                            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] OCR completed for Document ID {doc.Id}. Text length: {extractedText.Length}");
                                            LogBL.AddLog("OCR COMPLETADO", 1, doc.Id, $"OCR successful. Text length: {extractedText.Length}");
                                        }
                                    }
                                }
                            }
                            catch (Exception exOcr)
                            {
                                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] Error processing Document ID {doc.Id}: {exOcr.Message}");
                                extractedText = ""; // Mark as failed/empty to avoid re-processing
                                LogBL.AddLog("OCR FALLIDO", 1, doc.Id, $"Error: {exOcr.Message}");
                            }
                            finally
                            {
                                // REGLA DE NEGOCIO: texto de una PÁGINA fusionada va a acumular
                                // Documents.OCRText del PADRE, y la fila de página se borra.
                                // Sin fusión (MergedIntoDocumentId = null) se actualiza como siempre.
                                if (doc.MergedIntoDocumentId.HasValue)
                                {
                                    // This write is wrapped on its own, so a failure here only
                                    // clears textSaved and does not stop the batch.
                                    try
                                    {
                                        using (var ent = new pelbenexEntities())
                                        {
                                            // When the parent row is not found, the page text is
                                            // dropped, yet the page row below is still deleted.
                                            var parentDoc = ent.Documents.Find(doc.MergedIntoDocumentId.Value);
                                            if (parentDoc != null)
                                            {
                                                // Example: parent text "A" plus page text "B"
                                                // becomes "A", a newline, then "B"; an empty or null
                                                // parent takes the page text as it is.
                                                parentDoc.OCRText = string.IsNullOrEmpty(parentDoc.OCRText)
                                                    ? extractedText
                                                    : parentDoc.OCRText + Environment.NewLine + extractedText;
                                                parentDoc.LastUpdated = DateTime.Now;
                                            }
                                            // La fila de página queda OBSOLETA: se borran sus
                                            // etiquetas y luego su fila.
                                            var pageRow = ent.Documents.Find(doc.Id);
                                            if (pageRow != null)
                                            {
                                                // The page's tag links are removed in the same
                                                // context before the row itself, so both deletions
                                                // are saved together.
                                                var pageTags = ent.DocumentTagXREF.Where(x => x.DocumentId == pageRow.Id).ToList();
                                                if (pageTags.Any()) ent.DocumentTagXREF.RemoveRange(pageTags);
                                                ent.Documents.Remove(pageRow);
                                            }
                                            // One SaveChanges call commits the parent update and
                                            // the page deletion together; if it throws, none of
                                            // them are saved and the catch below keeps the image.
                                            ent.SaveChanges();
                                        }
                                    }
                                    catch (Exception exMergeOcr)
                                    {
                                        // Leaves the image file on disk, so the page can be OCR'd
                                        // again on a later run.
                                        textSaved = false;
                                        Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] Error routing OCR text to merged parent for Document ID {doc.Id}: {exMergeOcr.Message}");
                                    }
                                }
                                else
                                {
                                    // This call has no local catch: if it throws, the exception
                                    // leaves the finally block, skips the image deletion and ends
                                    // the whole run through the outer catch.
                                    docBL.UpdateOcrText(doc.Id, extractedText);
                                }

                                // Clean up the temporary image file after OCR is done or attempted,
                                // unless its text could not be saved: the page is OCR'd again
                                try
                                {
                                    // Runs for failed OCR as well, because textSaved is still true
                                    // in that case; an error here is only logged.
                                    if (textSaved) File.Delete(imagePath);
                                }
                                catch (Exception exDelete)
                                {
                                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] Error Deleting file {imagePath}: {exDelete.Message}");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] Unhandled exception in OCR process: {ex.Message}");
            }
            finally
            {
                stopwatch.Stop();
                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] OCR Process End! Total time: {stopwatch.Elapsed.TotalSeconds:F2} seconds.");

                // --- SizeOnDiskLog Logic ---
                try
                {
                    // Size logging runs only from 05:00 local time on, and at most once per day
                    // because of the check below.
                    if (DateTime.Now.Hour >= 5)
                    {
                        using (var conn = SQL.GetConnection("pelbenexCS"))
                        {
                            // Check if a log already exists for today
                            var checkDt = SQL.RunQuery("SELECT COUNT(*) FROM SizeOnDiskLog WHERE CAST(LogDate AS DATE) = CAST(GETDATE() AS DATE)", null, conn, null);
                            
                            // The query compares dates on the database server, while the insert
                            // below stores the local DateTime.Today, so both clocks should agree
                            // on the date.
                            if (checkDt.Rows.Count > 0 && Convert.ToInt32(checkDt.Rows[0][0]) == 0)
                            {
                                long totalSizeBytes = 0;
                                string imgPath = ConfigurationManager.AppSettings["ImagesPath"];
                                string pdfPath = ConfigurationManager.AppSettings["PDFsPath"];

                                if (Directory.Exists(imgPath)) totalSizeBytes += GetDirectorySize(imgPath);
                                if (Directory.Exists(pdfPath)) totalSizeBytes += GetDirectorySize(pdfPath);

                                // Example: 5,242,880 bytes divided by 1,048,576 gives 5 MB, kept
                                // as a decimal so fractions of a megabyte survive.
                                decimal totalSizeMB = (decimal)totalSizeBytes / (1024 * 1024);

                                // Save log
                                SQL.RunQuery("INSERT INTO SizeOnDiskLog (LogDate, TotalSizeMB) VALUES (@p1, @p2)", new System.Collections.ArrayList { DateTime.Today, totalSizeMB }, conn, null);

                                // Check warning
                                decimal diskSizeInMB, warnPercent;
                                // If either setting is missing or not numeric, the size is still
                                // logged but no warning is checked.
                                if (decimal.TryParse(ConfigurationManager.AppSettings["DiskSizeInMB"], out diskSizeInMB) &&
                                    decimal.TryParse(ConfigurationManager.AppSettings["WarningFilesSizePercent"], out warnPercent))
                                {
                                    // Example: 80,000 MB used on a 100,000 MB disk gives 80, which
                                    // exceeds a threshold of 75 and sends the email. A
                                    // DiskSizeInMB of 0 throws here and is reported by the catch
                                    // below.
                                    decimal percentSize = (totalSizeMB / diskSizeInMB) * 100;
                                    if (percentSize > warnPercent)
                                    {
                                        string emailTarget = ConfigurationManager.AppSettings["WarningFilesPercentEmail"];
                                        string subject = "ALERTA PELBENEX: Espacio en disco ocupado alto";
                                        string body = $@"
                                            <html>
                                                <body>
                                                    <h2>Alerta de Espacio en Disco</h2>
                                                    <p>El espacio ocupado por los archivos del sistema ha superado el umbral de advertencia.</p>
                                                    <ul>
                                                        <li><b>Tamaño total de archivos:</b> {totalSizeMB:N2} MB</li>
                                                        <li><b>Tamaño de disco configurado:</b> {diskSizeInMB:N2} MB</li>
                                                        <li><b>Porcentaje ocupado:</b> {percentSize:N2}%</li>
                                                        <li><b>Umbral de advertencia:</b> {warnPercent:N2}%</li>
                                                    </ul>
                                                    <p>Por favor, revise el almacenamiento del servidor.</p>
                                                </body>
                                            </html>";
                                        
                                        EmailBL.SendEmailFullGeneric(emailTarget, subject, body);
                                        Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] Warning email sent to {emailTarget}.");
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exSize)
                {
                    Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] Error in SizeOnDiskLog process: {exSize.Message}");
                }
            }
        }

        /// <summary>
        /// Returns the total byte size of all files under folderPath, including subfolders, or 0
        /// when reading the tree fails.
        /// </summary>
        private static long GetDirectorySize(string folderPath)
        {
            long length = 0;
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
                // The sum is added only after enumeration finishes, so an error partway through,
                // such as a folder that cannot be read, leaves length at 0 for the whole tree.
                length += dirInfo.EnumerateFiles("*", SearchOption.AllDirectories).Sum(fi => fi.Length);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] Error calculating directory size for {folderPath}: {ex.Message}");
            }
            // A failure is only written to the console, so the caller cannot tell an empty folder
            // from an unreadable one.
            return length;
        }
    }
}
