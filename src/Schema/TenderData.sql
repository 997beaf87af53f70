-- The tender database (SQL Server's TenderData_2008) that TransBillData reads, laid down for the
-- OLE DB stand-in: the tables and columns it reads or filters on. ##IDRelation is a global
-- temporary table that the host creates on SQL Server; here this script creates it.
CREATE TABLE td_FileRule (firu_ProjectID TEXT, firu_BondingRule INT);
CREATE TABLE td_ManageNode (mano_ProjectID TEXT, mano_ManageNodeID TEXT, mano_Name TEXT, mano_Code TEXT);
CREATE TABLE td_Project (proj_ProjectID TEXT);
CREATE TABLE td_BudgetNode (buno_ProjectID TEXT, buno_ManageNodeID TEXT, buno_BudgetNodeID TEXT, buno_ParentID TEXT,
	buno_Type INT, buno_IdxCode TEXT, buno_Idx INT, buno_Code TEXT, buno_Name TEXT, buno_Unit TEXT, buno_Amount DOUBLE,
	buno_CalculateRule TEXT, buno_IsPriceAnalysis YESNO, buno_PrintFx YESNO, buno_SGMethod TEXT,
	buno_OriginFullCode TEXT, buno_OriginCode TEXT);
CREATE TABLE td_ZBF2Relation (zbre_ProjectID TEXT, zbre_ManageNodeID TEXT, zbre_BudgetNodeID TEXT, zbre_ZBF2ID INT,
	zbre_Type INT);
CREATE TABLE td_BudgetBasicList (bubl_ProjectID TEXT, bubl_ManageNodeID TEXT, bubl_BudgetNodeID TEXT,
	bubl_BasicListID INT, bubl_Amount DOUBLE);
CREATE TABLE td_BasicList (bali_ProjectID TEXT, bali_BasicListID INT, bali_EnCode TEXT, bali_Name TEXT, bali_Spec TEXT,
	bali_Unit TEXT, bali_BuyType TEXT, bali_Buyer TEXT, bali_Price DOUBLE, bali_Type INT, bali_State INT);
CREATE TABLE td_JobContent (joco_ProjectID TEXT, joco_ManageNodeID TEXT, joco_BudgetNodeID TEXT, joco_JobContentID INT,
	joco_Idx INT, joco_Name TEXT, joco_Value TEXT);
CREATE TABLE td_JobIdentity (joid_ProjectID TEXT, joid_ManageNodeID TEXT, joid_BudgetNodeID TEXT,
	joid_JobIdentityID INT, joid_Idx INT, joid_Name TEXT, joid_Value TEXT);
CREATE TABLE td_BudgetCalc (buca_ProjectID TEXT, buca_ManageNodeID TEXT, buca_BudgetNodeID TEXT, buca_QuotaID INT,
	buca_IdxCode TEXT);
CREATE TABLE td_BudgetBasicListFX (bbfx_ProjectID TEXT, bbfx_ManageNodeID TEXT, bbfx_BudgetNodeID TEXT,
	bbfx_BasicListID INT, bbfx_Amount DOUBLE);
CREATE TABLE td_BasicListFX (blfx_ProjectID TEXT, blfx_BasicListFXID INT, blfx_BasicListID INT, blfx_Code TEXT,
	blfx_Name TEXT, blfx_Spec TEXT, blfx_Unit TEXT, blfx_Price DOUBLE, blfx_Type INT);
CREATE TABLE [##IDRelation] (CharID TEXT, AssitantCharID TEXT, AssitantCharIDAnother TEXT, IDType INT, IntID INT);
