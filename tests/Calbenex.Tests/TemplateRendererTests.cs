/*
 * Tests the HTML renderers and the backup report model. Each test builds a model, renders it and
 * checks the output text: escaping of the name, wrapping in exactly one layout, byte sizes shown
 * in binary units, the duration and the assembly version.
 */
using System;
using Calbenex.Library.TemplateRenderer.Models.Backups.Reports;
using Calbenex.Library.TemplateRenderer.Models.Tests;
using Calbenex.Library.TemplateRenderer.Renderers.Backups.Reports;
using Calbenex.Library.TemplateRenderer.Renderers.Tests;
using Xunit;

namespace Calbenex.Tests
{
    public class TemplateRendererTests
    {
        [Fact]
        public void BackupReportRendersInsideTheLayout()
        {
            // The name holds angle brackets so the test can check that they are HTML-escaped in
            // the output.
            var model = new BackupReportTemplateModel
            {
                Name = "Nightly <docs>",
                Result = "Error",
                TriggerType = "Scheduled",
                BeginTime = new DateTimeOffset(2026, 1, 2, 3, 0, 0, TimeSpan.Zero),
                EndTime = new DateTimeOffset(2026, 1, 2, 3, 5, 0, TimeSpan.Zero),
                Errors = new[] { "disk full", "host down" },
                Logs = new string[0],
                Files = new[] { "/home/a.txt", "/home/b.txt" },
                DeletedFiles = new string[0],
                SourceSize = 1536,
                SavedSize = 3221225472
            };

            var html = new BackupReportRenderer().Render(model);

            // Exactly one "<html>" shows the report is placed inside the layout once and not
            // nested in a second one.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(html, "<html>"));
            Assert.Contains("Nightly &lt;docs&gt;", html);
            Assert.Contains("disk full", html);
            Assert.Contains("host down", html);
            Assert.Contains("/home/a.txt", html);
            Assert.Contains("/home/b.txt", html);
            // 1536 bytes is 1536 / 1024 = 1.5 KB; 3221225472 is 3 × 1024³ = 3 GB; the five minutes
            // between begin and end show as 00:05:00.
            Assert.Contains("1.5 KB", html);
            Assert.Contains("3 GB", html);
            Assert.Contains("00:05:00", html);
            Assert.Contains("#c63f3f", html);
        }

        [Fact]
        public void ReportModelConvertsSizesAndDuration()
        {
            var model = new BackupReportTemplateModel { SourceSize = 1536, SavedSize = 1023, BeginTime = DateTimeOffset.Now };
            Assert.Equal("1.5 KB", model.SourceSizeString);
            // 1023 is below 1024, so it stays in bytes.
            Assert.Equal("1023 Bytes", model.SavedSizeString);
            Assert.Equal(TimeSpan.Zero, model.Duration);
            model.SourceSize = 3221225472;
            // 5 × 1024 × 1024 bytes reads as 5 MB.
            model.SavedSize = 5 * 1024 * 1024;
            Assert.Equal("3 GB", model.SourceSizeString);
            Assert.Equal("5 MB", model.SavedSizeString);
        }

        [Fact]
        public void TestSendMailRendersMessageAndVersion()
        {
            var html = new TestSendMailRenderer().Render(new TestSendMailTemplateModel());
            // The expected version comes from the renderer's own assembly, so the test follows
            // that assembly's version.
            var version = typeof(TestSendMailRenderer).Assembly.GetName().Version.ToString();

            Assert.Contains("Mail sending works", html);
            Assert.Contains("Version " + version, html);
            Assert.Contains("<html>", html);
        }
    }
}
