/*
 * Tests exporting a project through ProjectDistribution. Project lays a database holding an
 * old-format document stored as plain XML (BillFileVersion null, bFx set, one main material), a
 * current document stored zipped, one dtxm building, and prjMethod rows. GetPrjData followed by
 * SavePrjData writes a tender file that is a zip with one GB2312 XML entry. SavePrjXmlData writes
 * plain XML and stores the normalized documents back into the database.
 */
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text;
using Bill.Common.Data;
using Bill.Utils;
using Xunit;

namespace TransLib.Tests
{
	public class ExportTests
	{
		static string Project()
		{
			BillData old = Docs.Bill(new object[] { 1, "m3", "010401001001", "带形基础" }, new object[] { 2, "m3", "", "垫层" });
			old.BillDataProperty.Rows[0]["BillFileVersion"] = System.DBNull.Value;
			old.BillTable.Rows[0]["bFx"] = true;
			Docs.Add(old.MajorRCJTable, "BillId", 1, "MajorRCJName", "商品砼", "Price", 410.0, "bDZCL", false);
			BillData current = Docs.Bill(new object[] { 1, "m", "030801001001", "镀锌钢管" });
			return Db.Lay("Project", string.Format("insert into prjs(prjid,prjMethodMode) values(1,0);"
				+ "insert into prjBillData(prjid,BillDataID,Dtxmid,BillDataCode,BillDataName,IsDistributed,BillDataDoc) values"
				+ "(1,1,0,'A1','土建',false,'{0}'),(1,2,0,'A2','安装',false,'{1}');"
				+ "insert into dtxm values(1,3,'1#楼');"
				+ "insert into prjMethod(prjid,prjMethodID,RowNum,Name,Levels) values(1,1,'1','整体措施',1),"
				+ "(1,2,'1.1','安全文明施工',2),(1,3,'2.1','无父行',2),(1,4,'1.1.1','环境保护',3),(2,5,'1','其他工程',1);",
				old.XmlData, Libs.do_ZipStr(current.XmlData)));
		}

		[Fact]
		public void TheTenderFileHoldsTheProjectWithItsBillsNormalized()
		{
			string file = Project();
			string tender = Path.GetTempFileName();
			ProjectDistribution pd = new ProjectDistribution { MDBFileName = file };

			Assert.True(pd.SavePrjData(pd.GetPrjData(1), tender));

			DataSet ds = new DataSet();
			using (ZipArchive zip = ZipFile.OpenRead(tender))
			using (Stream s = Assert.Single(zip.Entries).Open())
				ds.ReadXml(new StreamReader(s, Encoding.GetEncoding("GB2312")), XmlReadMode.ReadSchema);
			// Writing the tender file leaves no "<tender>.xml" file beside it.
			Assert.False(File.Exists(tender + ".xml"));
			Assert.Equal("1", ds.ExtendedProperties["PrjID"]);
			Assert.NotEmpty((string)ds.ExtendedProperties["ZbFileDate"]);
			Assert.Equal("单价", Assert.Single(ds.Tables["PrjInfo"].Select())["PrjPactMode"]);
			Assert.Equal("1#楼", Assert.Single(ds.Tables["Dtxm"].Select())["DtxmName"]);

			BillData converted = Docs.Stored(ds.Tables["PrjBill"], 1);
			// The old document comes out with version 2, and its bFx is carried over as bNeedFx.
			Assert.Equal(2, converted.BillDataProperty.Rows[0]["BillFileVersion"]);
			Assert.Equal(true, converted.BillTable.Rows[0]["bNeedFx"]);
			Assert.Equal("镀锌钢管", Docs.Stored(ds.Tables["PrjBill"], 2).BillTable.Rows[0]["BillName"]);

			string rownums = string.Join(",", System.Array.ConvertAll(ds.Tables["PrjMethod"].Select("", "RowNum"), r => r["RowNum"]));
			Assert.Equal("1,1.1,1.1.1", rownums);
		}

		[Fact]
		public void ExportStoresTheNormalizedBillsBackAndWritesPlainXmlOnRequest()
		{
			string file = Project();
			string xml = Path.GetTempFileName();
			// This older price row for project 1 is gone after export; only the bill's main
			// material "商品砼" remains.
			Db.Exec(file, "insert into PrjRCJPrice(PrjID,PrjRCJPriceID,BillCode,Name,Price,bDZCL,SrcAttrib) values(1,9,'','旧石材',80,1,'2.1');");

			Assert.True(new ProjectDistribution { MDBFileName = file }.SavePrjXmlData(1, xml));

			// The document that was stored zipped is stored back as plain XML.
			Assert.StartsWith("<BillData>", Db.Values(file, "select BillDataDoc from prjBillData where BillDataID=2"));
			Assert.Contains("<bNeedFx>true</bNeedFx>", Db.Values(file, "select BillDataDoc from prjBillData where BillDataID=1"));
			Assert.Equal("商品砼", Db.Values(file, "select Name from PrjRCJPrice"));
			DataSet ds = new DataSet();
			ds.ReadXml(xml, XmlReadMode.ReadSchema);
			Assert.Equal(3, ds.Tables["PrjMethod"].Rows.Count);
			Assert.Equal(2, ds.Tables["PrjBill"].Rows.Count);
		}
	}
}
