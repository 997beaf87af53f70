/*
 * Tests FZToolData, which reads an FZTool database of flat tables into PrjData. File lays two
 * projects with their buildings, bill headers, bill rows, RCJ rows, a main material, work info and
 * characteristics. Load copies one project, or all of them when no id is given, into the PrjData
 * tables, with one BillData document per prjBillData row stored as plain XML. GetPrjIDs lists the
 * project ids in the file.
 */
using System.Data;
using Bill.Common.Data;
using bill.dataAccess.Tools;
using Xunit;

namespace TransLib.Tests
{
	public class FZToolDataTests
	{
		static string File()
		{
			return Db.Lay("FZTool", "insert into prjs(prjid,prjCode,prjName,prjArea,prjMethodMode) values"
				+ "(1,'P-1','一号工程',100,0),(2,'P-2','二号工程',2500.5,1);"
				+ "insert into Dtxm values(1,1,'1#楼',1),(2,7,'2#楼',2);"
				+ "insert into prjBillData values(1,1,1,'A1','一号土建'),(2,21,7,'B1','土建'),(2,40022,7,'B2','安装');"
				+ "insert into BillData(prjid,BillDataID,BillId,Code,BillName,Units,Amount,Price,bFx) values"
				+ "(1,1,1,'010101001001','平整场地','m2',1,1,0),"
				+ "(2,21,1,'010401001001','带形基础','m3',35.6,400,1),(2,21,2,'010403001001','矩形梁','m3',12.2,500,0),"
				+ "(2,40022,40003,'030801001001','镀锌钢管','m',80,30,0);"
				+ "insert into BillRCJ(prjid,BillDataID,BillId,BillRCJID,BillRCJName,BillRCJPrice,bZbrAdd) values"
				+ "(2,21,1,1,'综合人工',80,1),(2,21,1,2,'商品砼',410,0),(2,40022,40003,3,'综合人工',80,1);"
				+ "insert into MajorRCJInfoData(prjid,BillDataID,BillId,MajorRCJInfoID,MajorRCJName,MajorRCJUnits,Price,bDZCL)"
				+ " values(2,21,1,1,'商品砼','m3',410,0);"
				+ "insert into WorkInfoData values(2,21,2,1,'浇捣','养护');"
				+ "insert into CharacterData values(2,21,1,1,'砼强度','C30'),(2,21,2,1,'部位','梁');");
		}

		[Fact]
		public void LoadCopiesTheChosenProjectIntoPrjData()
		{
			PrjData pd = new PrjData();
			// Only project 2 is copied; project 1 and its bill stay out.
			new FZToolData(File()).Load(pd, 2);

			DataRow prj = Assert.Single(pd.prjInfo.Select());
			Assert.Equal(new object[] { 2, "二号工程", 2500.5, 1 }, new object[] { prj["prjID"], prj["prjName"], prj["prjArea"], prj["prjMethodMode"] });
			Assert.Equal("2#楼", Assert.Single(pd.Dtxm.Select())["DtxmName"]);
			Assert.Equal(2, pd.prjBillData.Rows.Count);

			BillData civil = Docs.Stored(pd.prjBillData, 21);
			// The loaded document has a single page with PageId 1, and both bill rows are placed
			// on it.
			Assert.Equal(new object[] { 1, 1 }, new object[] { civil.PageTable.Rows.Count, civil.PageTable.Rows[0]["PageId"] });
			Assert.Equal(2, civil.BillTable.Select("PageId=1").Length);
			DataRow foundation = civil.BillTable.Select("BillId=1")[0];
			Assert.Equal("带形基础", foundation["BillName"]);
			// The main material, characteristic and work info rows are linked to their bill
			// through the document's relations, not just copied in.
			Assert.Equal("商品砼", Assert.Single(foundation.GetChildRows("BillMajorRCJRelation"))["MajorRCJName"]);
			Assert.Equal("砼强度", Assert.Single(foundation.GetChildRows("BillCharacterRelation"))["CharacterName"]);
			Assert.Equal("浇捣", Assert.Single(civil.BillTable.Select("BillId=2")[0].GetChildRows("BillWorkInfoRelation"))["WorkContent"]);
			// Ordered by BillRCJID, bZbrAdd 1 and 0 become true and false.
			Assert.Equal(new object[] { true, false }, System.Array.ConvertAll(civil.BillRCJ.Select("BillId=1", "BillRCJID"), r => r["bZbrAdd"]));
			// BillId 40003 keeps its stored value instead of being renumbered.
			DataRow pipe = Assert.Single(Docs.Stored(pd.prjBillData, 40022).BillTable.Select());
			Assert.Equal(new object[] { 40003, "镀锌钢管" }, new object[] { pipe["BillId"], pipe["BillName"] });
			Assert.Equal("综合人工", Assert.Single(Docs.Stored(pd.prjBillData, 40022).BillRCJ.Select())["BillRCJName"]);
		}

		[Fact]
		public void LoadingAgainUpdatesInPlaceAndTheSameObjectLoadsAnotherProject()
		{
			PrjData pd = new PrjData();
			FZToolData fz = new FZToolData(File());
			fz.Load(pd, 2);
			// A second Load of the same project updates the existing rows, so the counts stay at
			// 1, 1 and 2.
			fz.Load(pd, 2);
			Assert.Equal(1, pd.prjInfo.Count);
			Assert.Equal(1, pd.Dtxm.Rows.Count);
			Assert.Equal(2, pd.prjBillData.Rows.Count);

			// Without an id, every project is loaded. Project 1 is appended after the existing
			// project 2, giving 2 + 1 = 3 bill documents.
			fz.Load(pd);
			Assert.Equal("2,1", string.Join(",", System.Array.ConvertAll(pd.prjInfo.Select(), r => r["prjID"])));
			Assert.Equal(3, pd.prjBillData.Rows.Count);
		}

		[Fact]
		public void GetPrjIDsListsTheFilesProjects()
		{
			Assert.Equal(new int[] { 1, 2 }, new FZToolData(File()).GetPrjIDs());
		}
	}
}
