-- The other tool's Access file (Jet) that FZToolData imports, laid down for the OLE DB stand-in:
-- the tables and columns it reads or filters on.
CREATE TABLE prjs (prjid INT PRIMARY KEY, prjGUID TEXT, prjCode TEXT, prjName TEXT, prjBDH TEXT, prjZBFW TEXT,
	prjAddr TEXT, prjInvestor TEXT, prjCorporate TEXT, prjWriteUnit TEXT, prjWriter TEXT, prjWriteDate TEXT,
	prjMemo TEXT, prjArea DOUBLE, prjMethodMode INT);
CREATE TABLE Dtxm (prjid INT, DtxmID INT, DtxmName TEXT, DtxmCount INT);
CREATE TABLE prjBillData (prjid INT, BillDataID INT, Dtxmid INT, BillDataCode TEXT, BillDataName TEXT);
CREATE TABLE BillData (prjid INT, BillDataID INT, BillId INT, Code TEXT, BillName TEXT, Units TEXT, Amount DOUBLE,
	Price DOUBLE, MMatPrice DOUBLE, BillMRCJ TEXT, Rules TEXT, bFx YESNO, BillAttrib TEXT, bFixedPrice YESNO);
CREATE TABLE BillRCJ (prjid INT, BillDataID INT, BillId INT, BillRCJID INT, BillRCJCode TEXT, BillRCJName TEXT,
	BillRCJSpecName TEXT, BillRCJUnits TEXT, BillRCJPrice DOUBLE, BillRCJAttrib TEXT, BillRCJbMajor YESNO,
	bZbrAdd YESNO, bFixedPrice YESNO, bZC YESNO);
CREATE TABLE MajorRCJInfoData (prjid INT, BillDataID INT, BillId INT, MajorRCJInfoID INT, MajorRCJCode TEXT,
	MajorRCJName TEXT, MajorRCJDescription TEXT, MajorRCJUnits TEXT, Price DOUBLE, bFixedPrice YESNO, bDZCL YESNO,
	MajorRCJAttrib TEXT);
CREATE TABLE WorkInfoData (prjid INT, BillDataID INT, BillId INT, WorkInfoID INT, WorkContent TEXT,
	WorkDescription TEXT);
CREATE TABLE CharacterData (prjid INT, BillDataID INT, BillId INT, CharacterId INT, CharacterName TEXT,
	CharacterValue TEXT);
