// Stand-in for the Tesseract NuGet wrapper, which is not served here: only the members the OCR program
// calls. The recognition is handed on to Debian's tesseract command (tesseract-ocr, tesseract-ocr-spa)
// with the engine's tessdata folder and language; an image it cannot read throws.
using System;
using System.Diagnostics;
using System.IO;

namespace Tesseract
{
    public enum EngineMode { Default }

    public class TesseractEngine : IDisposable
    {
        readonly string _dataPath;
        readonly string _language;

        public TesseractEngine(string dataPath, string language, EngineMode engineMode)
        {
            _dataPath = dataPath;
            _language = language;
        }

        public Page Process(Pix image)
        {
            var start = new ProcessStartInfo("tesseract")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Arguments = $"\"{image.Path}\" stdout -l {_language} --tessdata-dir \"{_dataPath}\"";
            using (var process = System.Diagnostics.Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                var text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("tesseract: " + error.Result.Trim());
                return new Page(text);
            }
        }

        public void Dispose() { }
    }

    public class Pix : IDisposable
    {
        internal string Path { get; }

        Pix(string path) { Path = path; }

        public static Pix LoadFromFile(string filename)
        {
            if (!File.Exists(filename))
                throw new IOException("Failed to load image: " + filename);
            return new Pix(System.IO.Path.GetFullPath(filename));
        }

        public void Dispose() { }
    }

    public class Page : IDisposable
    {
        readonly string _text;

        internal Page(string text) { _text = text; }

        public string GetText() => _text;

        public void Dispose() { }
    }
}
