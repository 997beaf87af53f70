-- The project's Access file (Jet), laid down for the OLE DB stand-in: the tables and columns the
-- library reads, writes or filters on.
CREATE TABLE prjs (prjid INT PRIMARY KEY, prjMethodMode INT, prjDistributed YESNO, PrjPactMode TEXT);
CREATE TABLE dtxm (prjid INT, DtxmID INT, DtxmName TEXT);
CREATE TABLE prjBillData (prjid INT, BillDataID INT PRIMARY KEY, Dtxmid INT, BillDataCode TEXT, BillDataName TEXT,
	BillDataSum DOUBLE, BillDataCreateDate DATETIME, IsDistributed YESNO, BillDataDoc MEMO);
CREATE TABLE PrjEQBill (PrjID INT, OrderCode TEXT);
CREATE TABLE prjMaterialPara (PrjID INT);
CREATE TABLE prjMethod (prjid INT, prjMethodID INT PRIMARY KEY, dtxmid INT, RowNum TEXT, BillCode TEXT, Code TEXT,
	Name TEXT, Units TEXT, Amount DOUBLE, Levels INT, Attrib TEXT, bValueMX YESNO);
CREATE TABLE PrjMethodRCJ (PrjMethodID INT, MethodRCJID INT, MethodRCJCode TEXT, RowNum TEXT);
CREATE TABLE prjOther (prjid INT, PrjOtherID INT);
CREATE TABLE prjOtherFX (prjid INT, prjotherfxcode TEXT);
CREATE TABLE lxxm (prjid INT);
CREATE TABLE PrjFee (prjid INT);
CREATE TABLE PrjRCJPrice (PrjID INT, PrjRCJPriceID INT PRIMARY KEY, RowNum TEXT, BillCode TEXT, BillRowCode TEXT,
	Code TEXT, Name TEXT, SpecName TEXT, Units TEXT, Attrib TEXT, SrcAttrib TEXT, Price DOUBLE, Amount DOUBLE,
	bFixedPrice YESNO, FBType TEXT, FBPerson TEXT, bDZCL YESNO, BasicListID INT);
CREATE TABLE PrjMajorRCJ (PrjID INT, PrjMajorRCJID INT PRIMARY KEY, RowNum TEXT, BillCode TEXT, BillRowCode TEXT,
	Code TEXT, Name TEXT, SpecName TEXT, Units TEXT, Attrib TEXT, SrcAttrib TEXT, FBType TEXT, FBPerson TEXT,
	bDZCL YESNO, BasicListID INT);
CREATE TABLE PrjCortrolParam (prjid INT);
CREATE TABLE PrjOtherCost (prjid INT);
