/*
 * Runs the separate OCR program under mono against a run folder with its own settings and images,
 * then checks the database and disk. RunOcr writes the settings file and waits for the process,
 * returning its exit code. WritePng draws a line of text for the OCR to read. The main test
 * creates a caja with four documents, one merged into another and one without an image, and
 * declares a disk too small for the PDF folder. It then runs the program twice to check that the
 * disk log and warning mail happen only once.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PELBENEX.BL;
using Xunit;

namespace PELBENEX.Tests
{
    public class OcrTests
    {
        /// <summary>
        /// Points at the OCR program's Debug build output for net48, under the repository root.
        /// </summary>
        static readonly string Exe = Path.Combine(Site.Root, "003_PELBENEXOCR/src/PELBENEX.OCR/bin/Debug/net48/PELBENEX.OCR.exe");

        /// <summary>Runs the OCR program from a run folder holding its config file (none when settings is null).</summary>
        static int RunOcr(string runFolder, string settings)
        {
            Directory.CreateDirectory(runFolder);
            if (settings != null)
                File.WriteAllText(Path.Combine(runFolder, @"C:\PELBENEX\PDIOCRConfiguration.data"), settings);
            var start = new ProcessStartInfo("mono", "\"" + Exe + "\"") { WorkingDirectory = runFolder, UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                // Standard output is read to the end before waiting, so a full pipe cannot stall
                // the child while the test waits for it.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        static void WritePng(string folder, string name, string text)
        {
            Directory.CreateDirectory(folder);
            // Draws black text on a white 1000 by 120 image, large enough for the OCR to read.
            using (var bitmap = new Bitmap(1000, 120))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.DrawString(text, new Font(FontFamily.GenericSansSerif, 28), Brushes.Black, 10, 30);
                bitmap.Save(Path.Combine(folder, name + ".png"), ImageFormat.Png);
            }
        }

        [Fact]
        public void OcrFillsTextMergesPagesLogsMissingImagesAndWatchesTheDisk()
        {
            Site.Init();
            var run = Path.Combine(Site.Root, "var", "ocr-test");
            var images = Path.Combine(run, "images");
            var hierarchyBL = new HierarchyBL();
            var caja = hierarchyBL.AddHierarchy(Site.Unique("Caja"), 1, null, 1);
            var folder = Path.Combine(images, hierarchyBL.GetHierarchyFilePath(caja.Id));
            var documentBL = new DocumentBL();
            var single = documentBL.AddDocument(caja.Id, Guid.NewGuid().ToString(), 1, 1, "Oficio");
            var parent = documentBL.AddDocument(caja.Id, Guid.NewGuid().ToString(), 1, 2, "Expediente");
            var page = documentBL.AddDocument(caja.Id, Guid.NewGuid().ToString(), 1, 3, "Pagina");
            var missing = documentBL.AddDocument(caja.Id, Guid.NewGuid().ToString(), 1, 4, "Perdido");
            // Page is merged into parent, so page's image text is expected to land on parent, and
            // page's row and tags to be removed.
            Site.Query("UPDATE Documents SET MergedIntoDocumentId = @p1 WHERE Id = @p2", parent.Id, page.Id);
            documentBL.AddTagsToDocument(page.Id, new System.Collections.Generic.List<string> { "pagina" }, 1);
            // Only single and page get images: parent relies on page's image, and missing has
            // none.
            WritePng(folder, single.Filename, "Acta de entrega número uno");
            WritePng(folder, page.Filename, "Segunda hoja del expediente");

            // MinutesToRun is left without a value so each run appends its own.
            var settings = $"pelbenexCS={System.Configuration.ConfigurationManager.AppSettings["pelbenexCS"]}\nImagesPath={images}\nPDFsPath={run}/pdfs\n"
                + "DiskSizeInMB=0.01\nWarningFilesSizePercent=1\nWarningFilesPercentEmail=avisos@pelbenex.local\nMinutesToRun=";
            // A 20480-byte file is 0.0195 MB, which rounds to the 0.02 MB the log query expects.
            // That is twice the 0.01 MB disk size and far over the 1 percent warning line.
            File.WriteAllBytes(Directory.CreateDirectory(run + "/pdfs").FullName + "/a.pdf", new byte[20480]);
            var mail = Directory.CreateDirectory(run + "/mail").FullName;
            long expected = DateTime.Now.Hour >= 5 ? 1 : 0; // 0.02 MB logged and warned after 05:00, once a day
            void DiskLoggedOnce()
            {
                Assert.Equal(expected, Site.Scalar("SELECT COUNT(*) FROM SizeOnDiskLog WHERE LogDate = CURDATE() AND TotalSizeMB = 0.02"));
                Assert.Equal(expected, Directory.GetFiles(mail).Length);
                Assert.All(Directory.GetFiles(mail), m => Assert.Contains("To: avisos@pelbenex.local", File.ReadAllText(m)));
            }
            // The first run, with 1, must exit with 0.
            Assert.Equal(0, RunOcr(run, settings + "1"));
            DiskLoggedOnce();

            Assert.Contains("entrega número uno", (string)Site.Scalar("SELECT OCRText FROM Documents WHERE Id = @p1", single.Id));
            // Once a document is processed, its image is removed.
            Assert.False(File.Exists(Path.Combine(folder, single.Filename + ".png")));
            Assert.Contains("Segunda hoja", (string)Site.Scalar("SELECT OCRText FROM Documents WHERE Id = @p1", parent.Id));
            Assert.Equal(0L, Site.Scalar("SELECT COUNT(*) FROM Documents WHERE Id = @p1", page.Id));
            Assert.Equal(0L, Site.Scalar("SELECT COUNT(*) FROM DocumentTagXREF WHERE DocumentId = @p1", page.Id));
            // A document with no image keeps empty text and gets an OCR FALLIDO log entry.
            Assert.Equal("", Site.Scalar("SELECT OCRText FROM Documents WHERE Id = @p1", missing.Id));
            Assert.NotEqual(0L, Site.Scalar("SELECT COUNT(*) FROM Logs l JOIN Events e ON e.Id = l.EventId WHERE e.Name = 'OCR FALLIDO' AND l.SubId = @p1", missing.Id));
            Assert.NotEqual(0L, Site.Scalar("SELECT COUNT(*) FROM Logs l JOIN Events e ON e.Id = l.EventId WHERE e.Name = 'OCR COMPLETADO' AND l.SubId = @p1", single.Id));

            // A second run, with 0, must leave the disk log count and the mail count where the
            // first run left them.
            Assert.Equal(0, RunOcr(run, settings + "0"));
            DiskLoggedOnce();
        }

        [Fact]
        public void WithoutItsConfigurationFileTheProgramExitsWithOne()
        {
            // No settings file is written, so the program must exit with 1.
            Assert.Equal(1, RunOcr(Path.Combine(Site.Root, "var", "ocr-noconfig"), null));
        }
    }
}
