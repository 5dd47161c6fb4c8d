/*
 * Runs the whole batch: it reads six lines of settings, then for each listed database it connects,
 * looks up that database's OU instance and generated-report folder, generates any pending report
 * requests and consolidates any generated reports. One Excel application serves every database and
 * is quit only after the last one. The connection, command, adapter and datasets are shared fields
 * reused for every database, so after each database they are cleared and the connection is closed,
 * whether that database succeeded or failed. A failure in one database is logged and the loop goes
 * on to the next.
 */
using System;
using System.IO;
using Microsoft.VisualBasic.CompilerServices;

namespace ReliabilityAnalysis
{
    internal sealed partial class mdlReliability
    {
        //The start: reads the settings (server, databases, user, password, template folder, FTP folder),
        //then generates the pending reports of each database and consolidates its generated reports
        public static void Main()
        {
            // The lines are read in a fixed order: server, comma-separated database list, user,
            // password, template folder, FTP folder. A missing line reads as null, so a missing
            // database line makes Split throw before any work starts.
            sRead = new StreamReader("ReliabilityReports.cfg");
            ServerName = sRead.ReadLine();
            DBList = sRead.ReadLine().Split(',');
            UserName = sRead.ReadLine();
            Password = sRead.ReadLine();
            Templatepath = sRead.ReadLine();
            FtpPath = sRead.ReadLine();
            sRead.Close();

            exObj = new Microsoft.Office.Interop.Excel.Application();

            foreach (string DBItem in (string[])DBList)
            {
                DBname = DBItem.Trim();
                oCurrDatabase = DBname;
                DBString = DBname;
                ErrFlag = "N";

                try
                {
                    // The catalog is the current database, so the option query below, which names
                    // no database, reads this database's tables.
                    conn.ConnectionString = "Data Source=" + ServerName + ";Initial Catalog=" + DBString +
                        ";User ID=" + UserName + ";Password=" + Password;
                    conn.Open();
                    cmd.Connection = conn;

                    //OU instance and the folder of the generated reports
                    qryGenPath = "SELECT setoptdtl_ouinstance, setoptdtl_value" +
                         " FROM basra_set_option_dtl, " +
                         " basra_set_option_param_values " +
                         " WHERE SetOpt_Metadata_type    =   'AnaOpt' " +
                         " AND SetOpt_paramcode   =   'RptGenPath' " +
                         " AND SetOptdtl_OptKeyCode    =   SetOpt_OptKeyCode " +
                         " AND setoptdtl_status    =   'D' ";
                    cmd.CommandText = qryGenPath;
                    sda.SelectCommand = cmd;
                    sda.Fill(ds);
                    // Only the first option row is used. If there is none, Rows[0] throws, the
                    // error is logged, and the rest of this database is skipped.
                    sOUInst = Conversions.ToInteger(ds.Tables[0].Rows[0][0]);
                    oGenPath = ds.Tables[0].Rows[0][1].ToString();

                    //The pending report requests
                    qryReportChk = "SELECT r.OuInstance, r.FleetId, r.RptYear, r.RptMonth, r.RptMonthText, l.ReportSp, r.ReportName, r.GeneratedUser" +
                        " FROM " + oCurrDatabase + "..BASRA_Rel_Report_Request r, " + oCurrDatabase + "..BASRA_Rel_Report_List l" +
                        " WHERE r.ReportName = l.ReportName AND r.OuInstance = " + sOUInst + " AND r.Status = 'P'";
                    cmd.CommandText = qryReportChk;
                    // The adapter still holds cmd, so replacing its text is enough to run this
                    // query.
                    sda.Fill(ds1);
                    if (ds1.Tables[0].Rows.Count > 0)
                        ReportGeneration();

                    //The generated reports that wait for a report book
                    qryConschk = "SELECT COUNT(*) FROM " + oCurrDatabase + "..BASRA_Generated_ReportList_VW Where Ouinstance = " + sOUInst;
                    cmd.CommandText = qryConschk;
                    sda.Fill(ds2);
                    // COUNT(*) always yields one row, so Rows[0] is safe to read here even when
                    // nothing waits.
                    if (Conversions.ToInteger(ds2.Tables[0].Rows[0][0]) > 0)
                        Consolidate_Report();
                }
                catch (Exception e)
                {
                    // The entry is the database name, a dash, then the message. The steps after
                    // the failing one are skipped, and the cleanup below still runs.
                    Errorlog(oCurrDatabase + "-" + e.Message);
                }

                // Fill appends to tables that already hold rows, so without these clears Rows[0]
                // and the counts would still show the first database's data.
                ds.Clear();
                ds1.Clear();
                ds2.Clear();
                dsSetOption.Clear();
                conn.Close();
            }

            exObj.Quit();
        }
    }
}
