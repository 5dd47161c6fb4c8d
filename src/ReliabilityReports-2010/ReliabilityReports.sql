-- ReliabilityReports database for MariaDB: the tables, view and procedures that mdlReliability uses.
-- Safe to load again.
CREATE TABLE IF NOT EXISTS basra_set_option_param_values (SetOpt_OptKeyCode INT PRIMARY KEY,
  SetOpt_Metadata_type VARCHAR(20), SetOpt_paramcode VARCHAR(30));
CREATE TABLE IF NOT EXISTS basra_set_option_dtl (setoptdtl_ouinstance INT, SetOptdtl_OptKeyCode INT,
  setoptdtl_value VARCHAR(255), setoptdtl_status CHAR(1), PRIMARY KEY (setoptdtl_ouinstance, SetOptdtl_OptKeyCode));
INSERT IGNORE INTO basra_set_option_param_values VALUES (1, 'AnaOpt', 'RptBookGen'), (2, 'AnaOpt', 'RptGenPath');
INSERT IGNORE INTO basra_set_option_dtl VALUES (1, 1, '0', 'D'), (1, 2, 'Generated', 'D');

-- The reports: the procedure that computes each, its report group and its order in a book
CREATE TABLE IF NOT EXISTS BASRA_Rel_Report_List (ReportName VARCHAR(60) PRIMARY KEY, ReportSp VARCHAR(60),
  ReportGroup VARCHAR(30), RptOrder INT);
INSERT IGNORE INTO BASRA_Rel_Report_List VALUES ('Component Removals', 'BASRA_CompRemoval_Rpt_Sp', 'Components', 1),
  ('ATA Removal Summary', 'BASRA_AtaSummary_Rpt_Sp', 'Systems', 2);

-- Report requests: Status P pending, G generated (GenReportName), C consolidated (ConsReportName)
CREATE TABLE IF NOT EXISTS BASRA_Rel_Report_Request (OuInstance INT, FleetId VARCHAR(20), RptYear INT, RptMonth INT,
  RptMonthText CHAR(3), ReportName VARCHAR(60), GeneratedUser VARCHAR(30), Status CHAR(1) NOT NULL DEFAULT 'P',
  GenReportName VARCHAR(200), ErrorReturn VARCHAR(255), ConsReportName VARCHAR(200),
  PRIMARY KEY (OuInstance, FleetId, RptYear, RptMonth, ReportName));

CREATE TABLE IF NOT EXISTS BasRa_ExeclRpt_Version (ERV_ReportName VARCHAR(60) PRIMARY KEY, ERV_VersionNo VARCHAR(10));
INSERT IGNORE INTO BasRa_ExeclRpt_Version VALUES ('Component Removals', '2');

CREATE TABLE IF NOT EXISTS BASRA_Component_Removal (OuInstance INT, FleetId VARCHAR(20), RemovalYear INT,
  RemovalMonth INT, AtaChapter VARCHAR(10), PartNo VARCHAR(40), Reason VARCHAR(20));

CREATE OR REPLACE VIEW BASRA_Generated_ReportList_VW AS
  SELECT r.OuInstance AS Ouinstance, r.FleetId, l.RptOrder, r.GenReportName, l.ReportGroup,
    CONCAT(r.RptYear, '_', r.RptMonthText) AS YearMonth, r.ReportName
  FROM BASRA_Rel_Report_Request r JOIN BASRA_Rel_Report_List l ON l.ReportName = r.ReportName
  WHERE r.Status = 'G';

CREATE OR REPLACE PROCEDURE Basra_rel_reports_update_sp(p_OuInstance INT, p_User VARCHAR(30), p_Flag INT,
  p_Service VARCHAR(30), p_Fleet VARCHAR(20), p_Month CHAR(3), p_Year INT, p_ReportName VARCHAR(200),
  p_ReportName1 VARCHAR(200), p_ErrorReturn VARCHAR(255))
  UPDATE BASRA_Rel_Report_Request SET Status = 'G', GenReportName = p_ReportName, ErrorReturn = p_ErrorReturn
  WHERE Status = 'P' AND OuInstance = p_OuInstance AND FleetId = p_Fleet AND RptYear = p_Year
    AND RptMonthText = p_Month AND CONCAT(RptYear, '_', RptMonthText, '_', FleetId, '_', ReportName) = p_ReportName1;

-- '%' for the fleet or the group matches any
CREATE OR REPLACE PROCEDURE Basra_Rel_Con_Update_Sp(p_OuInstance INT, p_Flag INT, p_Fleet VARCHAR(20),
  p_Group VARCHAR(30), p_YearMonth VARCHAR(20), p_FileName VARCHAR(200))
  UPDATE BASRA_Rel_Report_Request r JOIN BASRA_Rel_Report_List l ON l.ReportName = r.ReportName
  SET r.Status = 'C', r.ConsReportName = p_FileName
  WHERE r.Status = 'G' AND r.OuInstance = p_OuInstance AND r.FleetId LIKE p_Fleet AND l.ReportGroup LIKE p_Group
    AND CONCAT(r.RptYear, '_', r.RptMonthText) = p_YearMonth;

-- The reports of one book: of a report group when p_SetOpt is 0, else of a fleet
CREATE OR REPLACE PROCEDURE BASRA_ReportIndx_Sp(p_Flag INT, p_OuInstance INT, p_SetOpt VARCHAR(10),
  p_Fleet VARCHAR(20), p_Group VARCHAR(30), p_YearMonth VARCHAR(20))
  SELECT FleetId, ReportName, GenReportName FROM BASRA_Generated_ReportList_VW
  WHERE Ouinstance = p_OuInstance AND YearMonth = p_YearMonth
    AND IF(p_SetOpt = '0', ReportGroup = p_Group, FleetId = p_Fleet)
  ORDER BY FleetId, RptOrder;

DELIMITER //
-- Component Removals: removals by part number, then by reason
CREATE OR REPLACE PROCEDURE BASRA_CompRemoval_Rpt_Sp(p_Flag INT, p_OuInstance INT, p_Service VARCHAR(30),
  p_User VARCHAR(30), p_Fleet VARCHAR(20), p_Month INT, p_Year INT, p_Guid VARCHAR(40))
BEGIN
  SELECT PartNo, AtaChapter, COUNT(*) FROM BASRA_Component_Removal
  WHERE OuInstance = p_OuInstance AND FleetId = p_Fleet AND RemovalYear = p_Year AND RemovalMonth = p_Month
  GROUP BY PartNo, AtaChapter ORDER BY PartNo, AtaChapter;
  SELECT Reason, COUNT(*) FROM BASRA_Component_Removal
  WHERE OuInstance = p_OuInstance AND FleetId = p_Fleet AND RemovalYear = p_Year AND RemovalMonth = p_Month
  GROUP BY Reason ORDER BY Reason;
END //
DELIMITER ;

-- ATA Removal Summary: removals and unscheduled removals by ATA chapter
CREATE OR REPLACE PROCEDURE BASRA_AtaSummary_Rpt_Sp(p_Flag INT, p_OuInstance INT, p_Service VARCHAR(30),
  p_User VARCHAR(30), p_Fleet VARCHAR(20), p_Month INT, p_Year INT, p_Guid VARCHAR(40))
  SELECT AtaChapter, COUNT(*), SUM(Reason = 'Unscheduled') FROM BASRA_Component_Removal
  WHERE OuInstance = p_OuInstance AND FleetId = p_Fleet AND RemovalYear = p_Year AND RemovalMonth = p_Month
  GROUP BY AtaChapter ORDER BY AtaChapter;
