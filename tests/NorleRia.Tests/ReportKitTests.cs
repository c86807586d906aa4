/*
 * Tests the report kit's writers and planning without the app host. One test pages a findings
 * table onto slides and checks the deck with the OpenXML validator; another writes sections into
 * an xlsx workbook and a flow document and reads both back. The preflight tests check the plan
 * that counts rows, sheets and pages before anything is written, and the history tests check the
 * JSON store that records generated reports under a scope fingerprint.
 */
using System.Data;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using Telerik.Documents.Flow.Model;
using Telerik.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Documents.Spreadsheet.Model;
using VelriLio.ReportKit.Model;
using VelriLio.ReportKit.Sections;
using VelriLio.ReportKit.Slides;
using VelriLio.ReportKit.Writers;
using A = DocumentFormat.OpenXml.Drawing;

namespace NorleRia.Tests;

public class ReportKitTests
{
    [Fact]
    public void A_findings_table_is_written_to_a_pptx_a_slide_per_page()
    {
        var options = new SlideTableOptions { Title = "Open findings" };
        // Sixty rows, with only row index 1 marked Critical.
        var rows = Enumerable.Range(1, 60).Select(i => new[] { $"Plugin {i}", i == 2 ? "Critical" : "Medium" }).ToList();
        var summary = new SlideSummary { Title = "Summary" };
        summary.Tiles.Add(new SlideSummaryTile("60", "Findings"));
        using var output = new MemoryStream();

        // The style callback colors the Severity cell of Critical rows and leaves the rest at the
        // default.
        var plan = PptxTableWriter.Write(output, ["Finding", "Severity"], rows, options, summary: summary,
            cellStyle: (r, c) => rows[r][1] == "Critical" && c == 1 ? SlideCellStyle.On("C00000", true) : null);

        output.Position = 0;
        using var deck = PresentationDocument.Open(output, false);
        Assert.Empty(new OpenXmlValidator().Validate(deck));
        var slides = deck.PresentationPart!.Presentation!.SlideIdList!.Elements<DocumentFormat.OpenXml.Presentation.SlideId>()
            .Select(s => (SlidePart)deck.PresentationPart.GetPartById(s.RelationshipId!)).ToList();
        // Sixty rows do not fit on one slide, so the writer pages them.
        Assert.True(plan.Pages.Count > 1);
        // One summary slide comes first, then one slide per planned page.
        Assert.Equal(plan.Pages.Count + 1, slides.Count);
        Assert.Contains("60", slides[0].Slide!.InnerText);
        // Each table slide holds exactly one table whose first row repeats the header.
        var tables = slides.Skip(1).Select(s => s.Slide!.Descendants<A.Table>().Single()).ToList();
        Assert.All(tables, t => Assert.Equal(["Finding", "Severity"], t.Elements<A.TableRow>().First().Elements<A.TableCell>().Select(c => c.InnerText)));
        // The first-column cells of all table slides, in order, equal the sixty inputs, so no row
        // is dropped or repeated across pages.
        Assert.Equal(rows.Select(r => r[0]), tables.SelectMany(t => t.Elements<A.TableRow>().Skip(1).Select(r => r.Elements<A.TableCell>().First().InnerText)));
        // Row 0 is the header, so row 2 is data row index 1, the Critical one; its last cell is
        // Severity.
        var critical = tables[0].Elements<A.TableRow>().ElementAt(2).Elements<A.TableCell>().Last();
        Assert.Equal("C00000", critical.TableCellProperties!.GetFirstChild<A.SolidFill>()!.RgbColorModelHex!.Val!.Value);
        // Page numbers count every slide, the summary slide included.
        Assert.Contains($"Page 2 of {slides.Count}", slides[1].Slide!.InnerText);
    }

    [Fact]
    public void The_sections_write_a_workbook_and_a_document()
    {
        var findings = new DataTable();
        findings.Columns.Add("Host");
        findings.Columns.Add("Severity");
        findings.Columns.Add("Output");
        findings.Rows.Add("web01", "Critical", "long text");
        findings.Rows.Add("db01", "Low", "more text");
        var registry = new ReportSectionRegistry()
            .Add(new KpiSection("kpi", "Key figures", "Executive", _ => [("Hosts", "2"), ("Findings", "2")]))
            .Add(new NarrativeSection("intro", "Introduction", "Executive", _ => [("Purpose", "Scan results for the quarter.")]))
            .Add(new BarChartSection("sev", "By severity", "Findings", _ => [new ChartBar("Critical", 1), new ChartBar("Low", 1)]))
            .Add(new TabularSection("findings", "Findings", "Findings", _ => findings, pdfColumns: ["Host", "Severity"],
                shading: (column, value) => column == "Severity" && value == "Critical" ? "C00000" : null));
        // The unknown section ID is reported in unknown rather than thrown.
        var sections = registry.Resolve(["kpi", "intro", "retired", "sev", "findings"], out var unknown);
        var ctx = new ReportContext(new ReportScope(), new ReportBranding { Title = "Quarterly report" });
        Assert.Equal(["retired"], unknown);

        var excel = new ExcelReportWriter(new Workbook());
        var pdf = new PdfReportWriter(ctx.Branding);
        // The cover page goes in before any section is written.
        pdf.AddCoverPage(ctx);
        foreach (var section in sections)
        {
            section.WriteExcel(excel, ctx);
            section.WritePdf(pdf, ctx);
        }

        var path = Path.Combine(Directory.CreateTempSubdirectory("reportkit-").FullName, "report.xlsx");
        // Exported with the xlsx provider, then reopened with ClosedXML so the check reads the
        // file, not the model in memory.
        using (var file = File.Create(path)) new XlsxFormatProvider().Export(excel.Workbook, file);
        using var workbook = new XLWorkbook(path);
        // Each section gets a sheet named by its title, in the resolved order.
        Assert.Equal(["Key figures", "Introduction", "By severity", "Findings"], workbook.Worksheets.Select(w => w.Name));
        var sheet = workbook.Worksheet("Findings");
        // The sheet holds a title row, the header and every data row, with all three columns kept,
        // unlike the PDF.
        Assert.Equal(["Findings", "Host", "Severity", "Output", "web01", "Critical", "long text", "db01", "Low", "more text"],
            sheet.CellsUsed().Select(c => c.GetString()));
        // Two cells right of the Critical label holds 0.5: one of the two findings.
        Assert.Equal(0.5, workbook.Worksheet("By severity").Search("Critical").Single().CellRight(2).GetDouble());

        var text = Text(pdf.Document.Sections.Single().Blocks).ToList();
        Assert.Contains("Quarterly report", text);
        Assert.Contains("Scan results for the quarter.", text);
        Assert.Contains("web01", text);
        // pdfColumns keeps only Host and Severity in the PDF, so the Output text is absent and a
        // note says how many columns are shown.
        Assert.DoesNotContain("long text", text);
        Assert.Contains(text, t => t.StartsWith("Showing 2 of 3 columns."));
    }

    /// <summary>
    /// Flattens each paragraph to the text of its runs and recurses into table cells, so nested
    /// tables are searched too.
    /// </summary>
    static IEnumerable<string> Text(IEnumerable<BlockBase> blocks) => blocks.SelectMany(b => b switch
    {
        Paragraph p => [string.Concat(p.Inlines.OfType<Run>().Select(r => r.Text))],
        Table t => t.Rows.SelectMany(r => r.Cells).SelectMany(c => Text(c.Blocks)),
        _ => [],
    });

    [Fact]
    public void Preflight_counts_rows_sheets_and_pages_and_flags_what_fails()
    {
        var ctx = new ReportContext(new ReportScope());
        // Section b's count delegate gives its rows without running the throwing rows delegate;
        // section d's failure becomes a warning.
        IReportSection[] sections =
        [
            new TabularSection("a", "Findings", "Findings", Rows(70), pdfMaxRows: 50),
            new TabularSection("b", "Hosts", "Endpoints", _ => throw new InvalidOperationException("unreachable"), count: _ => (10, 4)),
            new TabularSection("c", "Declines", "Findings", Rows(0)),
            new TabularSection("d", "Scans", "Findings", _ => throw new InvalidOperationException("store offline")),
        ];

        var plan = ReportPlanBuilder.Build(sections, ctx);

        // The failed section counts as zero rows.
        Assert.Equal([70, 10, 0, 0], plan.Sections.Select(s => s.RowCount));
        // 70 + 10 + 0 + 0 = 80 rows in all.
        Assert.Equal(80, plan.TotalRows);
        Assert.Equal(3, plan.SheetCount);
        Assert.Equal(5, plan.EstimatedPdfPages);
        // The first section is capped by pdfMaxRows, and its note says so.
        Assert.StartsWith("PDF shows the first 50 of 70 rows", plan.Sections[0].Note);
        // A warning names the section's title and the exception message.
        Assert.Equal(["Scans: store offline"], plan.Warnings);
    }

    [Theory]
    [InlineData(0, "No sections selected.")]
    [InlineData(2, "Every selected section is empty under the current scope.")]
    public void Preflight_warns_when_nothing_would_be_written(int emptySections, string warning)
    {
        var sections = Enumerable.Range(0, emptySections).Select(i => new TabularSection($"s{i}", $"S{i}", "Findings", Rows(0))).ToList();

        var plan = ReportPlanBuilder.Build(sections, new ReportContext(new ReportScope()));

        Assert.True(plan.IsEmpty);
        // An empty plan still counts one sheet and one PDF page.
        Assert.Equal((1, 1), (plan.SheetCount, plan.EstimatedPdfPages));
        Assert.Equal([warning], plan.Warnings);
    }

    /// <summary>
    /// Returns a rows delegate producing a one-column table with the given number of hosts.
    /// </summary>
    static Func<ReportScope, DataTable> Rows(int count) => _ =>
    {
        var table = new DataTable();
        table.Columns.Add("Host");
        for (var i = 0; i < count; i++) table.Rows.Add($"host{i}");
        return table;
    };

    [Fact]
    public void History_round_trips_and_is_read_per_scope_newest_first()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("reportkit-").FullName, "history", "reports.json");
        var store = new ReportHistoryStore(path);
        var scope = new ReportScope { ScanFiles = ["/a/q1.nessus", "/a/q2.nessus"], SeverityFloor = "Medium" };
        // The with copy changes IncludeInformational, so it gets a different fingerprint.
        var other = scope with { IncludeInformational = true };
        store.Append(new ReportHistoryEntry { GeneratedUtc = new DateTime(2026, 1, 1), ScopeFingerprint = scope.Fingerprint(), TemplateName = "Quarterly",
            Metrics = new Dictionary<string, string> { ["Critical"] = "4" } });
        store.Append(new ReportHistoryEntry { GeneratedUtc = new DateTime(2026, 4, 1), ScopeFingerprint = scope.Fingerprint(), TemplateName = "Quarterly" });
        store.Append(new ReportHistoryEntry { GeneratedUtc = new DateTime(2026, 5, 1), ScopeFingerprint = other.Fingerprint() });

        var reread = new ReportHistoryStore(path);
        // The same file names in another folder and another order give the same fingerprint, so
        // the store finds the two matching entries.
        var same = reread.ForScope(new ReportScope { ScanFiles = ["/b/q2.nessus", "/b/q1.nessus"], SeverityFloor = "Medium" }.Fingerprint());

        Assert.Equal(3, reread.Read().Count);
        // Entries come back newest first, and the entry stored under the other scope is left out.
        Assert.Equal([new DateTime(2026, 4, 1), new DateTime(2026, 1, 1)], same.Select(e => e.GeneratedUtc));
        Assert.Equal("4", same[1].Metrics["Critical"]);
        // A fingerprint is sixteen upper-case hex characters.
        Assert.Matches("^[0-9A-F]{16}$", scope.Fingerprint());
    }

    [Theory]
    [InlineData("not json")]
    [InlineData("null")]
    public void A_damaged_history_reads_as_empty_and_is_replaced_on_append(string content)
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("reportkit-").FullName, "reports.json");
        File.WriteAllText(path, content);
        var store = new ReportHistoryStore(path);

        // Unparsable text and a JSON null both read as an empty history.
        Assert.Empty(store.Read());
        store.Append(new ReportHistoryEntry { ScopeFingerprint = "F" });
        // The append replaced the damaged content with a readable list.
        Assert.Equal(["F"], store.Read().Select(e => e.ScopeFingerprint));
    }
}
