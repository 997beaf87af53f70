/*
 * Tests TransBillData, which turns the td_ budget tables for one management node into a BillData
 * XML document. Tender lays a TenderData database with a file rule, two management nodes (M1 and
 * M2) and a budget tree under M1, plus characteristics, work content, basic resource lists and
 * their analysis rows. Trans sets the connection string, project and node through ITransToXML and
 * calls DoTrans, and the result is read from XMLtext or ZipXMLtext. Load parses XMLtext into a
 * BillData for the asserts.
 */
using System.Data;
using Bill.Common.Data;
using Bill.Utils;
using Xunit;

namespace TransLib.Tests
{
	public class TransBillDataTests
	{
		static string Tender(int rule)
		{
			// The rule goes into td_FileRule. With rule 0 the formwork node N3 (type 3) is left
			// out; with rule 1 it is kept with BillAttrib "模".
			return Db.Lay("TenderData", "insert into td_FileRule values('P1'," + rule + ");"
				+ "insert into td_ManageNode values('P1','M1','1#楼土建','A1'),('P1','M2','2#楼','A2');"
				+ "insert into td_Project values('P1');"
				+ "insert into td_BudgetNode(buno_ProjectID,buno_ManageNodeID,buno_BudgetNodeID,buno_ParentID,buno_Type,"
				+ "buno_IdxCode,buno_Idx,buno_Code,buno_Name,buno_Unit,buno_Amount,buno_IsPriceAnalysis,buno_OriginCode) values"
				+ "('P1','M1','N0',null,0,'01',1,'','分部分项工程','',0,0,''),"
				+ "('P1','M1','N1','N0',2,'0101',2,'010401001001','带形基础','m3',35.6,1,'010401001001'),"
				+ "('P1','M1','N2','N0',2,'0102',3,'010403001001','矩形梁','m3',12.2,0,'010403001001'),"
				+ "('P1','M1','N3','N0',3,'0103',4,'010401001001','基础模板','m2',20,0,''),"
				+ "('P1','M2','N9',null,2,'01',1,'','其他','m',1,0,'');"
				+ "insert into td_ZBF2Relation values('P1','M1','N1',5,11),('P1','M1','N2',5,11),('P1','M2','N9',3,11);"
				+ "insert into td_JobIdentity(joid_ProjectID,joid_ManageNodeID,joid_BudgetNodeID,joid_Idx,joid_Name,joid_Value)"
				+ " values('P1','M1','N1',1,'砼强度','C30');"
				+ "insert into td_JobContent(joco_ProjectID,joco_ManageNodeID,joco_BudgetNodeID,joco_Idx,joco_Name,joco_Value)"
				+ " values('P1','M1','N1',1,'浇捣','养护');"
				+ "insert into td_BudgetBasicList values('P1','M1','N1',10,1.5),('P1','M1','N1',11,36.2),('P1','M1','N1',12,0.4);"
				+ "insert into td_BasicList values('P1',10,'0001','综合人工','','工日','','',80,1,0),"
				+ "('P1',11,'0402','商品砼','C30','m3','','',410,2,1),('P1',12,'0905','振动器','','台班','','',20,3,0);"
				+ "insert into td_BudgetBasicListFX values('P1','M1','N1',20,2.5);"
				+ "insert into td_BasicListFX values('P1',20,11,'0402','商品砼','C30','m3',40,2);");
		}

		static TransBillData Trans(string file, string manageNode)
		{
			ITransToXML t = new TransBillData();
			// Data Source points at the SQLite file that Tender laid.
			t.ConnectString = "Provider=SQLOLEDB;Data Source=" + file + ";Initial Catalog=TenderData_2008";
			t.ProjectID = "P1";
			t.ManageNodeID = manageNode;
			t.DoTrans();
			return (TransBillData)t;
		}

		static BillData Load(TransBillData t)
		{
			BillData bd = new BillData();
			bd.XmlData = t.XMLtext;
			return bd;
		}

		static string Column(DataTable t, string column)
		{
			return string.Join("|", System.Array.ConvertAll(t.Select(), r => r[column].ToString()));
		}

		[Fact]
		public void DoTransFillsABillDocumentFromTheBudgetData()
		{
			string file = Tender(0);
			BillData bd = Load(Trans(file, "M1"));

			DataRow p = bd.BillDataProperty.Rows[0];
			Assert.Equal(new object[] { "1#楼土建", "A1", 30, 2 }, new object[] { p["BillFileName"], p["BillCode"], p["PageSize"], p["BillFileVersion"] });
			Assert.Equal(4, bd.HeadTable.Rows.Count);
			Assert.Equal("分部分项工程|带形基础|矩形梁", Column(bd.BillTable, "BillName"));
			Assert.Equal("6|5|7", Column(bd.BillTable, "BillId"));
			Assert.Equal("1|m3|m3", Column(bd.BillTable, "Units"));
			Assert.Equal("||", Column(bd.BillTable, "BillAttrib"));
			// The description is built from the characteristic and the work content, joined by
			// "\r\n" with tab-indented values.
			Assert.Equal("项目特征\r\n========\r\n砼强度 :\r\n\tC30\r\n浇捣\r\n\t养护", bd.BillTable.Rows[1]["BillDescription"]);
			// The main material name joins the basic list's name and spec ("商品砼" + "C30"), and its
			// price is 410.
			Assert.Equal(new object[] { "商品砼C30", 410.0, true }, new object[] { bd.BillTable.Rows[1]["BillMRCJ"],
				bd.BillTable.Rows[1]["MMatPrice"], bd.BillTable.Rows[1]["bFixedPrice"] });
			Assert.Equal("砼强度", Assert.Single(bd.CharacterTable.Select())["CharacterName"]);
			Assert.Equal("养护", Assert.Single(bd.WorkInfoTable.Select())["WorkDescription"]);
			// The three resources come out in basic-list order, with type 1, 2 and 3 giving "人工",
			// "材料" and "机械". bZC follows the list's last column.
			Assert.Equal("人工|材料|机械", Column(bd.BillRCJ, "BillRCJAttrib"));
			Assert.Equal("False|True|False", Column(bd.BillRCJ, "bZC"));
			DataRow main = Assert.Single(bd.MajorRCJTable.Select());
			Assert.Equal(new object[] { 5, "商品砼", true }, new object[] { main["BillId"], main["MajorRCJName"], main["bFixedPrice"] });
			// The total is the analysis quantity times its price: 2.5 × 40 = 100.
			Assert.Equal(100.0, Assert.Single(bd.BillRCJZB.Select())["BillRCJTotal"]);
			Assert.Equal("N0 6,N1 5,N2 7", Db.Values(file, "select AssitantCharIDAnother||' '||IntID from [##IDRelation] where IDType=11"));
		}

		[Fact]
		public void RuleOneKeepsTheFormworkNodes()
		{
			BillData bd = Load(Trans(Tender(1), "M1"));
			Assert.Equal("分部分项工程|带形基础|矩形梁|基础模板", Column(bd.BillTable, "BillName"));
			Assert.Equal("|||模", Column(bd.BillTable, "BillAttrib"));
		}

		[Fact]
		public void AnUnknownManagementNodeEndsUpAsErrorTextInXMLtextAndTheConnectionIsClosed()
		{
			string file = Tender(0);
			TransBillData t = Trans(file, "M7");
			// An unknown node is not thrown as an exception; DoTrans returns and XMLtext holds the
			// error text.
			Assert.StartsWith("导入数据异常", t.XMLtext);
			Assert.Contains("生成数据异常", t.XMLtext);
			// No descriptor of this process still points at the database file after DoTrans
			// returns.
			Assert.Equal(0, Db.OpenHandles(file));
		}

		[Fact]
		public void ZipXMLtextDecompressesToXMLtext()
		{
			TransBillData t = Trans(Tender(0), "M1");
			// ZipXMLtext decompresses with do_UnZipStr back to exactly XMLtext.
			Assert.Equal(t.XMLtext, Libs.do_UnZipStr(t.ZipXMLtext));
		}
	}
}
