/*
 * Generates monthly reliability reports and then merges them into one Word document per group or
 * fleet. ReportGeneration takes each row of ds1 and runs that row's stored procedure over an ADO
 * connection. It pastes each result set into the Excel template sheet that the XML layout names,
 * runs the workbook's FinalMacro, records the status in SQL Server, saves the .xls and uploads it
 * by FTP. Consolidate_Report chooses grouping by report group or by fleet from a set option. For
 * each group it calls PageIndexing for an index workbook, then inserts Index.docx and each
 * per-report .docx into a fresh Word document. AddBookMark and ConsolidateWord then bookmark,
 * footer, save, record and upload that document. All methods share state through static fields,
 * and the connection settings, paths, Excel instance, SqlCommand connection and ds1 are read here
 * but never assigned, so they must hold values before either entry method runs.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using ReliabilityAnalysis;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Interop.Excel;
using ADODB;
using System.Net;
using System.Xml;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Word = Microsoft.Office.Interop.Word;

namespace ReliabilityAnalysis
{
    [StandardModule]
    internal sealed partial class mdlReliability
    {
        static StreamReader sRead;
        static string ServerName;
        static string DBname;
        static string UserName;
        static string Password;
        static object DBList;
        static string Templatepath;
        /// <summary>
        /// Excel instance shared by ReportGeneration and PageIndexing; neither method creates it,
        /// so it must already exist when they run.
        /// </summary>
        static Microsoft.Office.Interop.Excel.Application exObj;
        static Microsoft.Office.Interop.Excel.Workbook exwb;
        /// <summary>
        /// Word instance created fresh by Consolidate_Report and quit at its end; ConsolidateExcel
        /// and ConsolidateWord work through its Selection.
        /// </summary>
        static Microsoft.Office.Interop.Word.Application wdObj;
        static Microsoft.Office.Interop.Word.Document wdDoc;
        /// <summary>
        /// One SqlCommand and adapter are reused for every query, so each parameterised call clears
        /// Parameters before and after use to keep stale parameters out of the next query.
        /// </summary>
        static SqlConnection conn = new SqlConnection();
        static SqlCommand cmd = new SqlCommand();
        static SqlDataAdapter sda = new SqlDataAdapter();
        static DataSet ds = new DataSet();
        /// <summary>
        /// Report request list read by ReportGeneration; columns by position: OU instance, fleet
        /// name, year, month number, month text, stored procedure name, report name, generating
        /// user.
        /// </summary>
        static DataSet ds1 = new DataSet();
        static DataSet ds2 = new DataSet();
        static DataSet dsSetOption = new DataSet();
        static DataSet dsFltGrp = new DataSet();
        /// <summary>
        /// Rows for the current group or fleet and month, in order OU instance, fleet, report
        /// order, generated name, report group, year-month, report name; AddBookMark and
        /// DocumentDelete read the same table, so it must still be filled when they run.
        /// </summary>
        static DataSet dsConsGroup = new DataSet();
        static string qrystring;
        static string qryReportChk;
        static string qryConschk;
        static string qryGenPath;
        /// <summary>
        /// Numeric OU instance concatenated directly into the consolidation and index SQL text.
        /// </summary>
        static int sOUInst;
        static string oGenPath;
        /// <summary>
        /// Database name used as a prefix with ".." to reach the views and tables in that database.
        /// </summary>
        static string oCurrDatabase;
        static string DBString;
        static TextWriter Errtxt;
        static string ErrMsg;
        /// <summary>
        /// Consolidate_Report keeps inserting and saving only while this equals "N"; any other
        /// value makes it return at the next check.
        /// </summary>
        static string ErrFlag;
        static string qrySetOptChk;
        static string qryFltGroupChk;
        static string qryConsolChk;
        static string GenRepPathNew;
        /// <summary>
        /// Set-option value: "0" (or no row) selects consolidation by report group, anything else
        /// numeric selects consolidation by fleet.
        /// </summary>
        static string SetOptn;
        static string ReportGroup;
        static string YearMonth;
        static int flag;
        static string OUINSTANCE;
        static string FleetId;
        static int RptOrder;
        static string GenReportName;
        static string RptGrp;
        static string YrMnt;
        static string ReportName;
        static string GetGenPath;
        static int FlagY;
        /// <summary>
        /// Static counter used by Consolidate_Report's loops; ReportGeneration, PageIndexing and
        /// DocumentDelete declare their own j, which shadows this one.
        /// </summary>
        static int j;
        static string GetDocumentName;
        static string FileName;
        static string ReportFleet;
        static string FleetName;
        static string Report_Year;
        static int Report_Month_Int;
        static int sMltcnt;
        static string Report_Month_Char;
        static string Sp_Name;
        static string Rpt_Name;
        static string Generated_User;
        static string xmlFilePath;
        static XmlDocument oxmlobj = new XmlDocument();
        static XmlNode oReport;
        static XmlNode oColumns;
        static string sTemplateName;
        static string txtfilepath;
        static string qryVersionChk;
        static string getVersionNo;
        static string ErrorReturn;
        static string ReportName1;
        static DataSet ds3 = new DataSet();
        static string qryUpdateFlag;
        static string genFilePath;
        static string TemRepPath1;
        static string qryCommandText;
        /// <summary>
        /// ADO connection and recordset are used because Excel's CopyFromRecordset takes an ADO
        /// recordset and NextRecordset walks the procedure's multiple result sets.
        /// </summary>
        static ADODB.Connection AdoConn = new ADODB.ConnectionClass();
        static ADODB.Recordset adoRs = new ADODB.RecordsetClass();
        /// <summary>
        /// Parts of the paste range read from each Column element of the XML layout.
        /// </summary>
        static object sNoOfCol;
        static object sMulstartRow;
        static object sMulstartColumn;
        static object SheetVar;
        static object rangevar;
        static object vbcom;
        static string Sfilename;
        static string FtpPath;


        //Method for Generating the Reports
        public static void ReportGeneration()
        {

            // The database here comes from DBString, while PageIndexing builds the same string
            // from oCurrDatabase.
            AdoConn.ConnectionString = "PROVIDER=SQLOLEDB;DATA SOURCE=" + ServerName + ";" +
          "DATABASE=" + DBString + ";USER ID= '" + UserName + "';PASSWORD= '" + Password + "'";
            // Timeouts of zero make ADO wait without limit for long-running report procedures.
            AdoConn.CommandTimeout = 0;
            AdoConn.ConnectionTimeout = 0;
            AdoConn.Open("", "", "", -1);


            //Capture all errrors and log them
            if (Information.Err().Number > 0)
            {
                ErrMsg = oCurrDatabase + "-" + Information.Err().Description;
                Errorlog(ErrMsg);
            }
            else
            {
                // Excel stays hidden while templates are filled; it is made visible only around
                // the macro run.
                exObj.Visible = false;
                #region
                //ds1 is the DataSet that holds the list of reports to generate



                for (int i = 0; i <= ds1.Tables[0].Rows.Count - 1; i++)
                {
                    //Query the OU Instance that we need to run the queries against
                    OUINSTANCE = Conversions.ToString(ds1.Tables[0].Rows[i][0]);
                    FleetName = Conversions.ToString(ds1.Tables[0].Rows[i][1]);
                    Report_Year = Conversions.ToString(ds1.Tables[0].Rows[i][2]);
                    Report_Month_Int = Conversions.ToInteger(ds1.Tables[0].Rows[i][3]);
                    Report_Month_Char = Conversions.ToString(ds1.Tables[0].Rows[i][4]);
                    Sp_Name = Conversions.ToString(ds1.Tables[0].Rows[i][5]);
                    Rpt_Name = Conversions.ToString(ds1.Tables[0].Rows[i][6]);
                    Generated_User = Conversions.ToString(ds1.Tables[0].Rows[i][7]);

                    // The layout XML is reloaded for every request row, so edits to the file
                    // between rows take effect.
                    xmlFilePath = Templatepath + "/ReliabilityReports.xml";
                    oxmlobj.Load(xmlFilePath);

                    if (Information.Err().Number > 0)
                    {
                        ErrMsg = oCurrDatabase + "- XML file - " + Information.Err().Description;
                        Errorlog(ErrMsg);
                    }
                    else
                    { 
                        //declare the oXMLReport object as the list of reports selected in the report name column
                        oReport = oxmlobj.SelectSingleNode("/Reports/Report[@Name='" + Rpt_Name + "']");

                        //get the template names and no.of columns
                        sTemplateName = oReport.Attributes.Item(1).Value.ToString();
                        // Attribute positions matter: attribute 1 is the template file name and
                        // attribute 2 the multi-count; if no Report element has this name, oReport
                        // is null and this line throws.
                        sMltcnt = Conversions.ToInteger(oReport.Attributes.Item(2).Value);	
                        // Picks the first Column element; the sheet loop below moves through its
                        // siblings one per result set.
                        oColumns = oxmlobj.SelectSingleNode("/Reports/Report[@Name='" + Rpt_Name + "'] /Column");


                        //Open the two sheet Template report
                        TemRepPath1 = Templatepath + "/" + sTemplateName + ".xls";
                        // Workbooks.Add with a path creates a new workbook based on the template,
                        // so the template file itself is not altered.
                        exwb = exObj.Workbooks.Add(TemRepPath1);
                        exObj.Visible = false;

                        //Name the report according to the format
                        ReportName = Report_Year.ToString() + "_" + Report_Month_Char + "_" + FleetName + "_" + sTemplateName + ".xls";

                        //Execute the query

                        qryCommandText = "EXEC " + SqlQuoteName(Sp_Name) + " 1,'" + SqlQuote(OUINSTANCE) + "','service','" + SqlQuote(Generated_User) + "','" +
                        SqlQuote(FleetName) + "','" + Conversions.ToString(Report_Month_Int) + "','" + SqlQuote(Report_Year) + "','ToolGuid'";
                        // The procedure name is bracket-quoted and every string argument has its
                        // quotes doubled; the literals 1, 'service' and 'ToolGuid' are passed
                        // unchanged to every procedure.
                        adoRs = AdoConn.Execute(qryCommandText, out _);

                        if (Information.Err().Number > 0)
                        {
                            ErrMsg = oCurrDatabase + "- Execution of Report SP - " + Information.Err().Description;
                            Errorlog(ErrMsg);
                        }
                        else
                        {
                            //For each Sheet copy the data and execute the macro
                            for (int j = 0; j <= oReport.ChildNodes.Count - 1; j++)
                            {
                                // Column attributes by position: end column, start row, start
                                // column, sheet number. For example, "K", "4", "B", "2" build the
                                // range "B4:K25000" on the second sheet.
                                sNoOfCol = oColumns.Attributes.Item(0).Value.ToString();
                                sMulstartRow = oColumns.Attributes.Item(1).Value.ToString();
                                sMulstartColumn = oColumns.Attributes.Item(2).Value.ToString();
                                SheetVar = oColumns.Attributes.Item(3).Value.ToString();
                                rangevar = sMulstartColumn.ToString() + sMulstartRow + ":" + sNoOfCol + 25000;
                                // Converting to int makes Sheets[] pick the sheet by position
                                // rather than by name.
                                SheetVar = Conversions.ToInteger(SheetVar);
                                ((Microsoft.Office.Interop.Excel.Worksheet)exwb.Sheets[SheetVar]).Range[rangevar].CopyFromRecordset(adoRs);
                                oColumns = oColumns.NextSibling;
                                // Each pass pairs the next Column element with the next result
                                // set, so the procedure must return its result sets in the same
                                // order as the Column elements.
                                adoRs = adoRs.NextRecordset(out _);
                            }
                            adoRs = null;
                            // Text file named after the report in the output folder; an old copy
                            // is deleted before the macro runs.
                            txtfilepath = oGenPath + "/" + Report_Year + "_" + Report_Month_Char + "_" + FleetName + "_" + Rpt_Name + ".txt";

                            if (File.Exists(txtfilepath))
                            {
                                File.Delete(txtfilepath);
                            }


                            // Looks up the template version for this report; with no matching row
                            // the version stays "1" and is passed to the macro.
                            qryVersionChk = "SELECT ERV_VersionNo FROM " + oCurrDatabase.ToString() +
                                "..BasRa_ExeclRpt_Version where ERV_ReportName  = @ReportName";
                            cmd.CommandText = qryVersionChk;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@ReportName", Rpt_Name ?? "");
                            sda.SelectCommand = cmd;
                            sda.Fill(ds3);
                            cmd.Parameters.Clear();

                            getVersionNo = "1";
                            if (ds3.Tables[0].Rows.Count > 0)
                            {
                                getVersionNo = Conversions.ToString(ds3.Tables[0].Rows[0][0]);
                            }
                            // Emptying ds3 keeps the previous report's version row from being read
                            // for the next report.
                            ds3.Clear();



                            // Alerts are off so Excel does not prompt when the macro or the later
                            // SaveAs overwrites files.
                            exObj.DisplayAlerts = false;
                            exObj.Visible = true;
                            //ignore error messages from excel and continue to next line (file saving)
                            //	Excel was taking time to save file (when generating more than one report through 
                            //		application) and was throwing error and stopping process
                            try
                            {
                                // Runs FinalMacro in the new workbook with output folder, version
                                // and template folder; its return text, or the exception message
                                // on failure, is stored as the status sent to the update
                                // procedure.
                                ErrorReturn = Conversions.ToString(exObj.Run("FinalMacro", oGenPath, getVersionNo, Templatepath));
                            }
                            catch(Exception e1)
                            {
                                ErrorReturn = e1.Message;
                                Errorlog(e1.Message);
                            }


                            // Reaching VBComponents needs Excel to allow programmatic access to
                            // the VBA project; the two modules are removed so the saved report
                            // carries none of the template's macro code.
                            vbcom = exObj.Application.VBE.ActiveVBProject.VBComponents;

                            ((Microsoft.Vbe.Interop.VBComponents)vbcom).Remove(((Microsoft.Vbe.Interop.VBComponents)vbcom).Item("CommonFunction"));


                            if (Information.Err().Number > 0)
                            {
                                ErrMsg = "Error While Removing the Module Common Function";
                                Errorlog(ErrMsg);
                            }

                            ((Microsoft.Vbe.Interop.VBComponents)vbcom).Remove(((Microsoft.Vbe.Interop.VBComponents)vbcom).Item("Module1"));


                            if (Information.Err().Number > 0)
                            {
                                ErrMsg = "Error While Removing the Module Module1";
                                Errorlog(ErrMsg);
                            }

                            ReportName = Report_Year.ToString() + "_" + Report_Month_Char + "_" + FleetName + "_" + sTemplateName + ".xls";
                            // ReportName uses the template name while ReportName1 uses the report
                            // name without extension; the status procedure receives both.
                            ReportName1 = Report_Year.ToString() + "_" + Report_Month_Char + "_" + FleetName + "_" + Rpt_Name;

                            // Records the outcome of this report; 1 and 'service' are fixed
                            // arguments, and ErrorReturn carries the macro's result.
                            qryUpdateFlag = "EXEC Basra_rel_reports_update_sp @OuInstance,@GeneratedUser,1,'service',@FleetName," +
                                "@ReportMonth,@ReportYear,@ReportName,@ReportName1,@ErrorReturn";
                            cmd.CommandText = qryUpdateFlag;
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@OuInstance", OUINSTANCE.ToString());
                            cmd.Parameters.AddWithValue("@GeneratedUser", Generated_User ?? "");
                            cmd.Parameters.AddWithValue("@FleetName", FleetName ?? "");
                            cmd.Parameters.AddWithValue("@ReportMonth", Report_Month_Char ?? "");
                            cmd.Parameters.AddWithValue("@ReportYear", Report_Year.ToString());
                            cmd.Parameters.AddWithValue("@ReportName", ReportName);
                            cmd.Parameters.AddWithValue("@ReportName1", ReportName1);
                            cmd.Parameters.AddWithValue("@ErrorReturn", ErrorReturn ?? "");
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            if (Information.Err().Number > 0)
                            {
                                ErrMsg = oCurrDatabase + "-Error occurred while updating the Status flag";
                                Errorlog(ErrMsg);
                            }


                            // Saved under year, month text, fleet and template name, matching
                            // ReportName and the uploaded file name.
                            genFilePath = oGenPath + "/" + Report_Year.ToString() + "_" + Report_Month_Char + "_" + FleetName + "_" + sTemplateName + ".xls";

                            //if the file with the same name exists, delete it and save it
                            if (File.Exists(genFilePath))
                            {
                                File.Delete(genFilePath);
                            }


                            // xlExcel8 writes the Excel 97-2003 .xls format, matching the
                            // extension.
                            exwb.SaveAs(genFilePath, XlFileFormat.xlExcel8, Missing.Value, Missing.Value, Missing.Value, Missing.Value, XlSaveAsAccessMode.xlNoChange);
                            exwb.Close();
                            #endregion



                            #region "Code for file transfer"

                            // FtpPath is joined to the file name with no separator, so it must end
                            // with one.
                            Sfilename = Report_Year.ToString() + "_" + Report_Month_Char + "_" + FleetName + "_" + sTemplateName + ".xls";






                            // An upload failure is only logged, so the loop continues with the
                            // next report.
                            WebClient client = new WebClient();
                            try
                            {
                                client.Credentials = new NetworkCredential("<ftp-user>", "<ftp-password>");
                                client.UploadFile(new Uri(FtpPath + Sfilename), genFilePath);
                            }
                            catch (Exception e)
                            {
                                Errorlog(e.Message);
                            }


                            #endregion
                        }
                    }


                }
                

                // The connection closes only after the whole list; an open-time error skips this
                // branch entirely.
                AdoConn.Close();
            }
         }
        #region
        //method for consolidating reports 
        public static void Consolidate_Report()
        {

            // Each consolidation run starts its own Word instance, which is quit at the end of
            // this method.
            wdObj = new Microsoft.Office.Interop.Word.Application();
            GenRepPathNew = Templatepath + "/Consolidation_Template.docx";
            wdDoc = wdObj.Documents.Add(GenRepPathNew);
            // Reads the report-book option for this OU instance; only rows with status 'D' count.
            qrySetOptChk = "SELECT setoptdtl_value" +
                 " FROM basra_set_option_dtl, " +
                 " basra_set_option_param_values " +
                 " WHERE SetOpt_Metadata_type    =   'AnaOpt' " +
                 " AND SetOpt_paramcode   =   'RptBookGen' " +
                 " AND setoptdtl_ouinstance    =  " + sOUInst + "" +
                 " AND SetOptdtl_OptKeyCode    =   SetOpt_OptKeyCode " +
                 " AND setoptdtl_status    =   'D' ";


            cmd.CommandText = qrySetOptChk;
            sda.SelectCommand = cmd;
            sda.Fill(dsSetOption);

            // Without a setting row the default "0" selects consolidation by report group.
            SetOptn = "0";
            if (dsSetOption.Tables[0].Rows.Count > 0)
                SetOptn = dsSetOption.Tables[0].Rows[0][0].ToString();


            if (Conversions.ToDouble(SetOptn) == 0) //Consolidation by report group
            {
                qryFltGroupChk = "SELECT distinct ReportGroup, YearMonth FROM BASRA_Generated_ReportList_VW";
                cmd.CommandText = qryFltGroupChk;
                sda.SelectCommand = cmd;
                sda.Fill(dsFltGrp);

                for (int g = 0; g <= dsFltGrp.Tables[0].Rows.Count - 1; g++)
                {
                    ReportGroup = dsFltGrp.Tables[0].Rows[g][0].ToString();
                    YearMonth = dsFltGrp.Tables[0].Rows[g][1].ToString();
                    flag = 0;

                    // Rows come ordered by OU instance, fleet and report order, which fixes the
                    // order of pages in the final document and the order AddBookMark searches in.
                    qryConsolChk = "SELECT Ouinstance, FleetId, RptOrder, LTRIM(RTRIM(GenReportName)), ReportGroup, YearMonth, LTRIM(RTRIM(ReportName))  " +
                                    " FROM " + oCurrDatabase.ToString() + "..BASRA_Generated_ReportList_VW Where Ouinstance = " + sOUInst +
                                    " AND ReportGroup    = @ReportGroup AND YearMonth    =  @YearMonth Order by Ouinstance, FleetId, RptOrder ";
                    cmd.CommandText = qryConsolChk;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@ReportGroup", ReportGroup);
                    cmd.Parameters.AddWithValue("@YearMonth", YearMonth);
                    cmd.CommandTimeout = 0;
                    sda.SelectCommand = cmd;
                    sda.Fill(dsConsGroup);
                    cmd.Parameters.Clear();
                    // Builds the index workbook for the current ReportGroup and YearMonth before
                    // any document is inserted.
                    PageIndexing();
                    wdDoc.Close();
                    // Closing and reopening from the template gives each group an empty document;
                    // the first pass also closes the one opened at the start.
                    wdDoc = wdObj.Documents.Add(GenRepPathNew);

                    // FlagY makes Index.docx go in exactly once, ahead of the first report; a
                    // group with no rows gets no index.
                    FlagY = 0;

                    for (j = 0; j <= dsConsGroup.Tables[0].Rows.Count - 1; j++)
                    {
                        if (FlagY == 0)
                        {

                            GetDocumentName = "Index.docx";
                            ConsolidateExcel(ref GetDocumentName);


                            FlagY = 1;
                        }
                        OUINSTANCE = dsConsGroup.Tables[0].Rows[j][0].ToString();
                        FleetId = dsConsGroup.Tables[0].Rows[j][1].ToString();
                        RptOrder =Conversions.ToInteger(dsConsGroup.Tables[0].Rows[j][2].ToString());
                        GenReportName = dsConsGroup.Tables[0].Rows[j][3].ToString();
                        RptGrp = dsConsGroup.Tables[0].Rows[j][4].ToString();
                        YrMnt = dsConsGroup.Tables[0].Rows[j][5].ToString();
                        ReportName = dsConsGroup.Tables[0].Rows[j][6].ToString();

                        // A row is inserted only when its group and month match the pair being
                        // built.
                        if (Operators.CompareString(ReportGroup, RptGrp, false) == 0 & Operators.CompareString(YearMonth, YrMnt, false) == 0)
                        {
                            // Any ErrFlag other than "N" returns at once, skipping the remaining
                            // groups and the closing of Word below.
                            if (Operators.CompareString(ErrFlag, "N", false) == 0)
                            {

                                // Per-report document name, e.g. year-month "YM", fleet "F1",
                                // report "Delay" give "YM_F1_Delay.docx" in the output folder.
                                GetDocumentName = YrMnt + "_" + FleetId + "_" + ReportName + ".docx";
                                ConsolidateExcel(ref GetDocumentName);
                            }
                            else
                            {
                                return;
                            }
                        }

                    }

                    // Bookmarks are added only after every document is inserted, because
                    // AddBookMark searches the finished content.
                    AddBookMark();
                    // The output name takes YrMnt and RptGrp from the last row read.
                    FileName = YrMnt.ToString() + "_" + RptGrp;
                    GetGenPath = oGenPath;
                    if (Operators.CompareString(ErrFlag, "N", false) == 0)
                        ConsolidateWord(ref GetGenPath, FileName);
                    else
                    {
                        return;
                    }


                    // Clearing here keeps the next group's Fill from appending to this group's
                    // rows.
                    dsConsGroup.Clear();
                }
                dsFltGrp.Clear();
            }
            else  //Consolidate Fleet wise
            {
                // Fleet mode mirrors group mode, keyed on fleet and month instead of report group
                // and month.
                DataSet dsFltWise = new DataSet();

                string qryFltWise = "select distinct FleetId, YearMonth from BASRA_Generated_ReportList_VW";
                cmd.CommandText = qryFltWise;
                cmd.CommandType = CommandType.Text;
                sda.SelectCommand = cmd;
                sda.Fill(dsFltWise);

                for (int k = 0; k <= dsFltWise.Tables[0].Rows.Count - 1; k++)
                {
                    ReportFleet = dsFltWise.Tables[0].Rows[k][0].ToString();
                    YearMonth = dsFltWise.Tables[0].Rows[k][1].ToString();
                    flag = 0;

                    qryConsolChk = "SELECT Ouinstance, FleetId, RptOrder, LTRIM(RTRIM(GenReportName)), ReportGroup, YearMonth, LTRIM(RTRIM(ReportName))  " +
                                    " FROM " + oCurrDatabase.ToString() + "..BASRA_Generated_ReportList_VW Where Ouinstance = " + sOUInst +
                                    " AND FleetId    = @FleetId AND YearMonth    =  @YearMonth Order by Ouinstance, FleetId, RptOrder ";


                    cmd.CommandText = qryConsolChk;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@FleetId", ReportFleet);
                    cmd.Parameters.AddWithValue("@YearMonth", YearMonth);
                    cmd.CommandTimeout = 0;
                    sda.SelectCommand = cmd;
                    sda.Fill(dsConsGroup);
                    cmd.Parameters.Clear();
                    PageIndexing();

                    wdDoc.Close();
                    wdDoc = wdObj.Documents.Add(GenRepPathNew);

                    FlagY = 0;
                    for (j = 0; j <= dsConsGroup.Tables[0].Rows.Count - 1; j++)
                    {
                        if (FlagY == 0)
                        {
                            GetDocumentName = "Index.docx";
                            ConsolidateExcel(ref GetDocumentName);
                            FlagY = 1;
                        }
                        OUINSTANCE = dsConsGroup.Tables[0].Rows[j][0].ToString();
                        FleetId = dsConsGroup.Tables[0].Rows[j][1].ToString();
                        RptOrder = Conversions.ToInteger(dsConsGroup.Tables[0].Rows[j][2].ToString());
                        GenReportName = dsConsGroup.Tables[0].Rows[j][3].ToString();
                        // RptGrp is not read in this branch, so it keeps the value from an earlier
                        // run.
                        YrMnt = dsConsGroup.Tables[0].Rows[j][5].ToString();
                        ReportName = dsConsGroup.Tables[0].Rows[j][6].ToString();

                        if (Operators.CompareString(ReportFleet, FleetId, false) == 0 & Operators.CompareString(YearMonth, YrMnt, false) == 0)
                        {
                            if (Operators.CompareString(ErrFlag, "N", false) == 0)
                            {
                                GetDocumentName = YrMnt + "_" + FleetId + "_" + ReportName + ".docx";
                                ConsolidateExcel(ref GetDocumentName);
                            }
                            else
                            {
                                return;
                            }
                        }
                    }

                    AddBookMark();
                    // The output name takes YrMnt and FleetId from the last row read.
                    FileName = YrMnt + "_" + FleetId;
                    GetGenPath = oGenPath.ToString();
                    if (Operators.CompareString(ErrFlag, "N", false) == 0)
                        ConsolidateWord(ref GetGenPath, FileName);
                    else
                    {
                        return;
                    }



                    dsConsGroup.Clear();
                }
                dsFltWise.Clear();
            }

            // Closes the last document and quits Word once every group or fleet is done.
            wdDoc.Close();
            wdObj.Quit();

        }


        #endregion
        #region
        /* The method Below is to log all the error messages into a text(ErrorLog.Txt) file */
        public static void Errorlog(string ErrMsg)
        {
            // The relative path puts ErrorLog.txt in the process's current directory; each call
            // opens, appends one timestamped line and closes it.
            Errtxt = File.AppendText("ErrorLog.txt");
            Errtxt.WriteLine(ErrMsg + "---" + Conversions.ToString(DateAndTime.Now));
            Errtxt.Close();
            // Clearing Err stops the next Err check from logging the same error again.
            Information.Err().Clear();
            ErrMsg = "";
        }

        //Doubles single quotes so that a value can be placed inside a SQL string literal
        private static string SqlQuote(string value)
        {
            // Null becomes an empty string; e.g. O'Neil becomes O''Neil.
            return value == null ? "" : value.Replace("'", "''");
        }

        //Writes each part of a (possibly multi-part) object name as a bracketed SQL identifier
        private static string SqlQuoteName(string name)
        {
            // Handles dotted names one part at a time, e.g. dbo.[My]]Proc] becomes
            // [dbo].[My]]Proc].
            string[] parts = (name ?? "").Split('.');
            for (int p = 0; p < parts.Length; p++)
            {
                string part = parts[p].Trim();
                if (part.Length > 1 && part.StartsWith("[") && part.EndsWith("]"))
                    part = part.Substring(1, part.Length - 2).Replace("]]", "]");
                // Empty parts stay empty, so "db..proc" becomes "[db]..[proc]" and keeps the
                // default schema.
                parts[p] = part.Length == 0 ? "" : "[" + part.Replace("]", "]]") + "]";
            }
            return string.Join(".", parts);
        }


        /* The method Below is to consolidate excels to a single word */
        public static void ConsolidateExcel(ref string GetDocumentName)
        {
            string FilePath;
            int iPageCnt;

            try
            {


                // Files are read from the output folder, where the per-report documents and
                // Index.docx are expected.
                FilePath = oGenPath.ToString() + "/" + GetDocumentName;


                // Inserts the whole file at the cursor, so documents pile up in call order.
                wdObj.Selection.InsertFile(FilePath, "", false, false, false);
                iPageCnt = Conversions.ToInteger(wdObj.Selection.get_Information(WdInformation.wdActiveEndPageNumber));
                // The page break after every insert makes each report begin on a new page;
                // AddBookMark relies on the first one.
                wdObj.Selection.InsertBreak(WdBreakType.wdPageBreak);




            }
            catch (Exception err1)
            {
                // A missing or unreadable file is only logged, so consolidation goes on without
                // it.
                Errorlog(err1.Message);
            }
        }

        //The method below adds a bookmark at each report's name, searching the reports in their order
        //from the page break after the index
        public static void AddBookMark()
        {
            // "^m" is Word's search code for a manual page break; the first one follows the index,
            // so report names are searched only after it.
            Word.Range BookMarkRange = wdDoc.Content;
            BookMarkRange.Find.Execute("^m");
            int BookMarkFrom = BookMarkRange.End;

            for (int b = 0; b <= dsConsGroup.Tables[0].Rows.Count - 1; b++)
            {
                string BookMarkFleet = dsConsGroup.Tables[0].Rows[b][1].ToString();
                string BookMarkReport = dsConsGroup.Tables[0].Rows[b][6].ToString();

                // Each search runs from the end of the previous hit to the document end, so
                // repeated report names match successive occurrences in row order.
                BookMarkRange.SetRange(BookMarkFrom, wdDoc.Content.End);
                if (BookMarkRange.Find.Execute(BookMarkReport))
                {
                    // On a hit Find shrinks the range to the found text; non-word characters
                    // become underscores, e.g. fleet "F-1", report "Mean Time" give
                    // "Rpt_F_1_Mean_Time".
                    wdDoc.Bookmarks.Add(Regex.Replace("Rpt_" + BookMarkFleet + "_" + BookMarkReport, @"\W", "_"), BookMarkRange);
                    // A miss leaves the start unchanged, so the next report is searched from the
                    // same point.
                    BookMarkFrom = BookMarkRange.End;
                }
            }
        }

        //The method below adds the date and page numbers to the footer of the final document,
        //saves it in Word format, records it and uploads it
        public static void ConsolidateWord(ref string GetGenPath, string FileName)
        {

            WebClient client;
            string strUrl;


            try
            {


                //Footer
                Word.Section Section = wdObj.ActiveDocument.Sections[1];
                // Footer text is the current date and time, written to the first section's primary
                // footer.
                Section.Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.Text = Conversions.ToString(DateAndTime.Now);
                Word.HeaderFooter RepProdDate;
                RepProdDate = Section.Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary];
                // Adds right-aligned page numbers; true shows a number on the first page as well.
                RepProdDate.PageNumbers.Add(WdPageNumberAlignment.wdAlignPageNumberRight
                    , true);
                Section = null;
                
                //delete the last paragraph added by the index
                wdObj.Selection.EndKey(WdUnits.wdStory);

                // From the end of the document, steps up one line and deletes one word unit there,
                // removing what the last insert left behind.
                wdObj.Selection.MoveUp(WdUnits.wdLine, 1);

                wdObj.Selection.Delete(WdUnits.wdWord, 1);

                //save the final generated document


                wdDoc.SaveAs(GetGenPath + "/" + FileName + ".Docx");



                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Clear();

                // Group mode passes '%' for the fleet and fleet mode passes '%' for the group in
                // the status procedure.
                if (Conversions.ToDouble(SetOptn) == 0)
                {
                    // The recorded file name is built from YearMonth and ReportGroup, matching the
                    // name saved in group mode.
                    strUrl = YearMonth + "_" + ReportGroup + ".Docx";


                    cmd.CommandText = "exec Basra_Rel_Con_Update_Sp @OuInstance,1,'%',@ReportGroup,@YearMonth,@FileName";
                    cmd.Parameters.AddWithValue("@ReportGroup", ReportGroup ?? "");
                }
                else
                {
                    strUrl = YearMonth + "_" + ReportFleet + ".Docx";

                    cmd.CommandText = "exec Basra_Rel_Con_Update_Sp @OuInstance,1,@ReportFleet,'%',@YearMonth,@FileName";
                    cmd.Parameters.AddWithValue("@ReportFleet", ReportFleet ?? "");

                }

                // OUINSTANCE holds the OU instance of the last row inserted.
                cmd.Parameters.AddWithValue("@OuInstance", OUINSTANCE ?? "");
                cmd.Parameters.AddWithValue("@YearMonth", YearMonth ?? "");
                cmd.Parameters.AddWithValue("@FileName", strUrl);
                cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();

                #region
                /*Code for FileTrasnfer*/

                Sfilename = FileName + ".Docx";
                // Uploads the file just saved; the extension case matches the SaveAs call.
                genFilePath = GetGenPath + "/" + FileName + ".Docx";

                client = new WebClient();



                try
                {

                    client.Credentials = new NetworkCredential("<ftp-user>", "<ftp-password>");
                    client.UploadFile(new Uri(FtpPath + Sfilename), genFilePath);


                }

                catch (Exception err1)
                {
                    // Upload failures are logged here so the outer handler only sees save or
                    // database errors.
                    Errorlog(err1.Message);

                }

                #endregion


            }
            catch (Exception err4)
            {
                // A failure before the upload skips the status update and upload for this
                // document; consolidation still continues.
                Errorlog(err4.Message);

            }

        }

        //The method below walks the consolidated report list and checks for each generated document
        public static void DocumentDelete()
        {

            // Local j shadows the static counter, so calling this does not disturb
            // Consolidate_Report's loop.
            int j;

            for (j = 0; j <= dsConsGroup.Tables[0].Rows.Count - 1; j++)
            {
                OUINSTANCE = dsConsGroup.Tables[0].Rows[j][0].ToString();
                FleetId = dsConsGroup.Tables[0].Rows[j][1].ToString();
                RptOrder =Conversions.ToInteger(dsConsGroup.Tables[0].Rows[j][2].ToString());
                GenReportName = dsConsGroup.Tables[0].Rows[j][3].ToString();
                RptGrp = dsConsGroup.Tables[0].Rows[j][4].ToString();
                YrMnt = dsConsGroup.Tables[0].Rows[j][5].ToString();
                ReportName = dsConsGroup.Tables[0].Rows[j][6].ToString();

                // Builds the same per-report name that Consolidate_Report inserts, so the paths
                // match.
                GetDocumentName = YrMnt + "_" + FleetId + "_" + ReportName + ".docx";

                string FilePath = oGenPath.ToString() + "/" + GetDocumentName;

                if (File.Exists(FilePath))
                {
                }


            }

        }



        #endregion



        // The method below fills the index template in Excel, runs its macro and saves the workbook
        public static void PageIndexing()
        {

            // Opens the shared ADO connection against oCurrDatabase and closes it again after the
            // paste.
            AdoConn.ConnectionString = "PROVIDER=SQLOLEDB;DATA SOURCE=" + ServerName + ";" +
           "DATABASE=" + oCurrDatabase.ToString() + ";USER ID= '" + UserName + "';PASSWORD= '" + Password + "'";
            AdoConn.CommandTimeout = 0;
            AdoConn.ConnectionTimeout = 0;
            AdoConn.Open("", "", "", -1);


            string indexXmlPath = Templatepath + "/ReliabilityReports.xml";
            oxmlobj.Load(indexXmlPath);

            // The index layout is the XML Report element named "Report Index".
            Rpt_Name = "Report Index";
            //get the sheet names and no.of columns
            oReport = oxmlobj.SelectSingleNode("/Reports/Report[@Name='" + Rpt_Name + "']");
            sTemplateName = oReport.Attributes.Item(1).Value.ToString();
            sMltcnt = Conversions.ToInteger(oReport.Attributes.Item(2).Value.ToString());
            oColumns = oxmlobj.SelectSingleNode("/Reports/Report[@Name='" + Rpt_Name + "']/Column");


            //Open the two sheet Template report

            TemRepPath1 = Templatepath + "/" + sTemplateName + ".xls";

           exwb = exObj.Workbooks.Add(TemRepPath1);
            exObj.Visible = false;


            Sp_Name = "BASRA_ReportIndx_Sp";

            //Name the report according to the format
            ReportName = sTemplateName + ".xls";


            //Execute the query

            qryCommandText = "exec " + Sp_Name + " 1," + sOUInst + ",'" + SqlQuote(SetOptn) + "','" + SqlQuote(ReportFleet) + "','" + SqlQuote(ReportGroup) + "','" + SqlQuote(YearMonth) + "'";

            // Arguments: 1, OU instance, set option, fleet, group and year-month; the fleet or
            // group value the current mode does not use is whatever the fields last held.
            adoRs = AdoConn.Execute(qryCommandText, out _);
            //For each Sheet copy the data and execute the macro
            for (int j = 0; j <= oReport.ChildNodes.Count - 1; j++)
            {
                sNoOfCol = oColumns.Attributes.Item(0).Value.ToString();
                sMulstartRow = oColumns.Attributes.Item(1).Value.ToString();
                sMulstartColumn = oColumns.Attributes.Item(2).Value.ToString();
                SheetVar = oColumns.Attributes.Item(3).Value.ToString();
                // The range is built as in ReportGeneration, but every result set is pasted to the
                // sheet named "Sheet1".
                rangevar = sMulstartColumn.ToString() + sMulstartRow + ":" + sNoOfCol + 25000;
                ((Microsoft.Office.Interop.Excel.Worksheet)exwb.Sheets["Sheet1"]).Range[rangevar].CopyFromRecordset(adoRs);

                oColumns = oColumns.NextSibling;


                adoRs = adoRs.NextRecordset(out _);
            }

            adoRs = null;
            AdoConn.Close();
            exObj.Application.DisplayAlerts = false;

            // The index macro takes only the output folder and template folder.
            ErrorReturn = Conversions.ToString(exObj.Run("FinalMacro", oGenPath, Templatepath));

            // Doubles single quotes in the macro's return text.
            ErrorReturn = Strings.Replace(ErrorReturn, "'", "''", 1, -1, CompareMethod.Binary);
            // Saved as Generated_ plus the template name in the output folder; an old copy is
            // deleted first.
            string indexFilePath = oGenPath.ToString() + "/Generated_" + sTemplateName + ".xls";


            //If the file with the same name exists, delete it and save it
            if (File.Exists(indexFilePath))
            {
                File.Delete(indexFilePath);
            }



            exObj.ActiveWorkbook.SaveAs(indexFilePath);
          
            // Workbooks.Close closes every workbook open in this Excel instance, not just the
            // index.
            exObj.Workbooks.Close();

               
        }
    }
}
