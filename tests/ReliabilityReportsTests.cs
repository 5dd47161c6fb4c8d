// Each test runs the built program as its users do, in a folder and a database of its own, and reads what it left:
// the saved files, the database rows, ErrorLog.txt and the uploads, fetched back over FTP.
using System.Diagnostics;
using System.Net;
using Microsoft.VisualBasic.CompilerServices;
using Xunit;

public class ReliabilityReportsTests : IDisposable
{
    /// <summary>
    /// The program's own folder, four levels up from the test output. Its SQL script and Templates
    /// folder are used by every test.
    /// </summary>
    static readonly string Source = Path.GetFullPath(AppContext.BaseDirectory + "../../../../src/ReliabilityReports-2010");
    static readonly NetworkCredential FtpUser = new NetworkCredential("<ftp-user>", "<ftp-password>");
    /// <summary>
    /// The text of the Index.docx that the tests place; every book must begin with it.
    /// </summary>
    const string Index = "Report Index\nComponent Removals\nATA Removal Summary\n";
    readonly string work = Directory.CreateTempSubdirectory("reliability").FullName;
    /// <summary>
    /// The first 12 hex digits of a fresh GUID, so each test gets a database of its own and tests
    /// can run side by side.
    /// </summary>
    readonly string db = "reliability_" + Guid.NewGuid().ToString("N")[..12];
    readonly string ftp;

    public ReliabilityReportsTests()
    {
        // Exec fails the test on a nonzero exit, so a failed schema load stops the test here
        // instead of at a later assert.
        Exec("mariadb", "-h127.0.0.1 -ureliability -preliability", "CREATE DATABASE " + db);
        Sql(File.ReadAllText(Source + "/ReliabilityReports.sql"));
        // The asserts read the reports from this folder, which sits under the folder the program
        // runs in.
        Directory.CreateDirectory(work + "/Generated");
        // The FTP folder is named after the temp folder so that parallel tests never share
        // uploads. It is made before the run so that the program can upload into it.
        ftp = "ftp://127.0.0.1:2121/" + Path.GetFileName(work) + "/";
        var folder = WebRequest.Create(ftp);
        folder.Method = WebRequestMethods.Ftp.MakeDirectory;
        folder.Credentials = FtpUser;
        folder.GetResponse().Close();
    }

    /// <summary>
    /// IF EXISTS is used because only ConsolidatesEachDatabaseByItsOwnBookOption creates the second
    /// database.
    /// </summary>
    public void Dispose() => Sql("DROP DATABASE " + db + "; DROP DATABASE IF EXISTS " + db + "_2");

    /// <summary>
    /// Standard input is closed so that the process sees the end of its input. Output is read fully
    /// before WaitForExit so that a full pipe can't deadlock both processes.
    /// </summary>
    static string Exec(string file, string args, string input, string dir = null)
    {
        var process = Process.Start(new ProcessStartInfo(file, args) { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true });
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output;
    }

    /// <summary>
    /// -N -B gives tab-separated rows with no header, so results compare as lines such as
    /// "A320\tComponent Removals\n".
    /// </summary>
    string Sql(string sql) => Exec("mariadb", "-h127.0.0.1 -ureliability -preliability -N -B " + db, sql);

    // Starts the program with its settings; returns what it wrote to ErrorLog.txt
    string Run(string ftpPath, string databases = null)
    {
        // The lines follow the order Main reads them in. The database list defaults to this test's
        // database alone.
        File.WriteAllLines(work + "/ReliabilityReports.cfg", new[] { "127.0.0.1", databases ?? db, "reliability", "reliability", Source + "/Templates", ftpPath });
        // Runs in work, so the relative settings file is found there and ErrorLog.txt lands there.
        Exec("dotnet", AppContext.BaseDirectory + "ReliabilityReports.dll", "", work);
        // An empty string means nothing was logged, so Assert.Equal("", Run(...)) checks for an
        // error-free run.
        return File.Exists(work + "/ErrorLog.txt") ? File.ReadAllText(work + "/ErrorLog.txt") : "";
    }

    string Generated(string name) => File.ReadAllText(work + "/Generated/" + name);

    /// <summary>
    /// Compares the local bytes with the downloaded bytes, proving that the upload is complete and
    /// unchanged.
    /// </summary>
    void AssertUploaded(string name) => Assert.Equal(File.ReadAllBytes(work + "/Generated/" + name), new WebClient { Credentials = FtpUser }.DownloadData(ftp + name));

    /// <summary>
    /// Of the five removals, only three are A320 in November 2026; the October row and the B737 row
    /// must stay out of the reports. The requests are inserted without a Status, and the program
    /// picks up only Status 'P'.
    /// </summary>
    void RequestBothReports() => Sql(
        "INSERT INTO BASRA_Component_Removal VALUES (1,'A320',2026,11,'32','PN-100','Unscheduled'), (1,'A320',2026,11,'32','PN-100','Scheduled')," +
        " (1,'A320',2026,11,'29','PN-200','Unscheduled'), (1,'A320',2026,10,'21','PN-300','Unscheduled'), (1,'B737',2026,11,'21','PN-300','Unscheduled');" +
        "INSERT INTO BASRA_Rel_Report_Request (OuInstance, FleetId, RptYear, RptMonth, RptMonthText, ReportName, GeneratedUser) VALUES" +
        " (1,'A320',2026,11,'Nov','Component Removals','planner'), (1,'A320',2026,11,'Nov','ATA Removal Summary','planner')");

    void AssertBothReportsGenerated()
    {
        // The workbook's expected tail. {0} is 2 for the component report and 1 for the ATA
        // summary.
        string macro = "Run FinalMacro(Generated, {0}, " + Source + "/Templates)\nRemove CommonFunction\nRemove Module1\nSaved as xlExcel8\n";
        // Worked example: PN-100 (ATA 32) was removed twice, once scheduled and once unscheduled,
        // and PN-200 (ATA 29) once. Sheet2 therefore counts Scheduled 1 and Unscheduled 2, three
        // A320 November rows in all.
        Assert.Equal("Sheet1!A4\tPN-100\nSheet1!B4\t32\nSheet1!C4\t2\nSheet1!A5\tPN-200\nSheet1!B5\t29\nSheet1!C5\t1\n" +
            "Sheet2!A4\tScheduled\nSheet2!B4\t1\nSheet2!A5\tUnscheduled\nSheet2!B5\t2\n" + string.Format(macro, 2), Generated("2026_Nov_A320_CompRemoval.xls"));
        // Rows start at 5 and run in ATA order, 29 before 32.
        Assert.Equal("Sheet1!B5\t29\nSheet1!C5\t1\nSheet1!D5\t1\nSheet1!B6\t32\nSheet1!C6\t2\nSheet1!D6\t1\n" + string.Format(macro, 1), Generated("2026_Nov_A320_AtaSummary.xls"));
        // Each request leaves Status 'P' and records its file name, built as year_month
        // text_fleet_short name.
        Assert.Equal("ATA Removal Summary\t2026_Nov_A320_AtaSummary.xls\nComponent Removals\t2026_Nov_A320_CompRemoval.xls\n",
            Sql("SELECT ReportName, GenReportName FROM BASRA_Rel_Report_Request WHERE Status <> 'P' ORDER BY ReportName"));
    }

    [Fact]
    public void GeneratesRecordsAndUploadsThePendingReports()
    {
        RequestBothReports();
        Run(ftp);
        AssertBothReportsGenerated();
        AssertUploaded("2026_Nov_A320_CompRemoval.xls");
        AssertUploaded("2026_Nov_A320_AtaSummary.xls");
    }

    [Fact]
    public void LogsAFailedUploadAndStillSavesAndRecordsEveryReport()
    {
        RequestBothReports();
        // Nothing listens on port 1, so both uploads fail. The error is logged, yet both reports
        // must still be saved and recorded.
        Assert.Contains("Unable to connect to the remote server", Run("ftp://127.0.0.1:1/"));
        AssertBothReportsGenerated();
    }

    static string Document(string fleet, string report) => "Reliability report\n" + report + "\n" + fleet + ", Nov 2026\n";

    // Two reports generated for each of two fleets, and the documents that the templates' macro leaves
    const string GeneratedRequests = "INSERT INTO BASRA_Rel_Report_Request (OuInstance, FleetId, RptYear, RptMonth, RptMonthText, ReportName, GeneratedUser, Status, GenReportName)" +
        " SELECT 1, f, 2026, 11, 'Nov', ReportName, 'planner', 'G', CONCAT('2026_Nov_', f, '_', ReportName) FROM BASRA_Rel_Report_List, (SELECT 'A320' f UNION SELECT 'B737') fleets;";
    /// <summary>
    /// Writes Index.docx and one .docx per fleet and report, named as GeneratedRequests names them
    /// plus .docx. The file named by missingDocument is left out so that its absence gets logged.
    /// </summary>
    void GenerateBothReportsForTwoFleets(string missingDocument)
    {
        Sql(GeneratedRequests);
        File.WriteAllText(work + "/Generated/Index.docx", Index);
        foreach (string fleet in new[] { "A320", "B737" })
            foreach (string report in new[] { "Component Removals", "ATA Removal Summary" })
                if (missingDocument != fleet + " " + report)
                    File.WriteAllText(work + "/Generated/2026_Nov_" + fleet + "_" + report + ".docx", Document(fleet, report));
    }

    // The index, then each report's document, a page break between; a bookmark at each report's name; date and page numbers in the footer
    void AssertBook(string name, params string[] fleetReports)
    {
        // Each report adds a form feed, so a book has one page for the index plus one per report,
        // as checked below.
        string text = Index + string.Concat(fleetReports.Select(fleetReport => "\f" + Document(fleetReport[..4], fleetReport[5..])));
        // Plus 19, the length of "Reliability report\n", puts each bookmark at the report-name
        // line. For example, Rpt_A320_Component_Removals points just past the first form feed plus
        // 19.
        string bookmarks = string.Concat(fleetReports.Select(fleetReport => "Rpt_" + fleetReport.Replace(' ', '_') + "\t" +
            (text.IndexOf(Document(fleetReport[..4], fleetReport[5..])) + 19) + "\n"));
        // The footer must begin with today's date as Conversions.ToString formats it, followed by
        // a space.
        Assert.StartsWith(text + "\n[Bookmarks]\n" + bookmarks + "[Footer]\n" + Conversions.ToString(DateTime.Today) + " ", Generated(name));
        Assert.EndsWith("\tpage numbers wdAlignPageNumberRight on " + (fleetReports.Length + 1) + " pages\n", Generated(name));
        AssertUploaded(name);
    }

    [Fact]
    public void ConsolidatesOneBookPerReportGroup()
    {
        GenerateBothReportsForTwoFleets(null);
        Assert.Equal("", Run(ftp));
        // With the shipped option, there is one book per report group, each holding both fleets in
        // fleet order.
        AssertBook("2026_Nov_Components.Docx", "A320 Component Removals", "B737 Component Removals");
        AssertBook("2026_Nov_Systems.Docx", "A320 ATA Removal Summary", "B737 ATA Removal Summary");
        // The index workbook must equal one of the two listings, which holds one group's rows
        // only; the test doesn't check which group.
        Assert.Contains(Generated("Generated_Index.xls"), new[] { "Component Removals", "ATA Removal Summary" }.Select(report =>
            $"Sheet1!A3\tA320\nSheet1!B3\t{report}\nSheet1!C3\t2026_Nov_A320_{report}\nSheet1!A4\tB737\nSheet1!B4\t{report}\nSheet1!C4\t2026_Nov_B737_{report}\n" +
            "Run FinalMacro(Generated, " + Source + "/Templates)\n"));
        // Every request ends with Status 'C' and the name of the book that holds it.
        Assert.Equal("A320\tATA Removal Summary\t2026_Nov_Systems.Docx\nA320\tComponent Removals\t2026_Nov_Components.Docx\n" +
            "B737\tATA Removal Summary\t2026_Nov_Systems.Docx\nB737\tComponent Removals\t2026_Nov_Components.Docx\n",
            Sql("SELECT FleetId, ReportName, ConsReportName FROM BASRA_Rel_Report_Request WHERE Status = 'C' ORDER BY FleetId, ReportName"));
    }

    // The second database has no book option: its books are by report group, not by the first database's option
    [Fact]
    public void ConsolidatesEachDatabaseByItsOwnBookOption()
    {
        string second = db + "_2";
        // Setting key 1 to '1' gives one book per fleet, as this test and the next one show.
        Sql("UPDATE basra_set_option_dtl SET setoptdtl_value = '1' WHERE SetOptdtl_OptKeyCode = 1");
        GenerateBothReportsForTwoFleets(null);
        // USE switches the rest of the batch to the second database. Its key-1 option row is
        // deleted there, so its books fall back to report groups.
        Sql("CREATE DATABASE " + second + "; USE " + second + ";" + File.ReadAllText(Source + "/ReliabilityReports.sql") + GeneratedRequests +
            "DELETE FROM basra_set_option_dtl WHERE SetOptdtl_OptKeyCode = 1");
        // Both databases go in one comma-separated line, and the run must log nothing.
        Assert.Equal("", Run(ftp, db + "," + second));
        AssertBook("2026_Nov_A320.Docx", "A320 Component Removals", "A320 ATA Removal Summary");
        // This book can only come from the second database, since the first one builds books per
        // fleet.
        AssertBook("2026_Nov_Components.Docx", "A320 Component Removals", "B737 Component Removals");
    }

    [Fact]
    public void ConsolidatesOneBookPerFleetAndLogsAMissingDocument()
    {
        Sql("UPDATE basra_set_option_dtl SET setoptdtl_value = '1' WHERE SetOptdtl_OptKeyCode = 1");
        GenerateBothReportsForTwoFleets("B737 ATA Removal Summary");
        // The log names the missing file, and the B737 book holds only the Component Removals
        // document, giving 2 pages.
        Assert.Contains("2026_Nov_B737_ATA Removal Summary.docx", Run(ftp));
        AssertBook("2026_Nov_A320.Docx", "A320 Component Removals", "A320 ATA Removal Summary");
        AssertBook("2026_Nov_B737.Docx", "B737 Component Removals");
        // Both B737 requests are still marked with the book, including the one whose document was
        // missing.
        Assert.Equal("A320\t2026_Nov_A320.Docx\nA320\t2026_Nov_A320.Docx\nB737\t2026_Nov_B737.Docx\nB737\t2026_Nov_B737.Docx\n",
            Sql("SELECT FleetId, ConsReportName FROM BASRA_Rel_Report_Request WHERE Status = 'C' ORDER BY FleetId"));
    }
}
