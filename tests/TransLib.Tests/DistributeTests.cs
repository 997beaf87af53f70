/*
 * Tests how bill documents are split into pages, both through a whole project and node by node.
 * The project tests build small BillData documents with Docs and store them in a fresh Project
 * database from Db.Lay. They run ProjectDistribution.DistributeProject, then read the stored
 * documents and tables back to check pages, footers, continuation rows and main-material rows. The
 * node tests build a tree of BillNode, BillNodeEx or BillNodeMethod over BillTable rows. They then
 * either collect blocks with GetMiniBlockList and split them with FitToPage, or write a node onto
 * a fresh page with PutDataToPage and compare the columns through Docs.Column. Each test lays its
 * own temporary database, so no test depends on another.
 */
using System.Collections;
using System.Data;
using Bill.Common.Data;
using Bill.Utils;
using bill.dataAccess.Tools;
using Xunit;

namespace TransLib.Tests
{
	public class DistributeTests
	{
		/// <summary>
		/// Civil gives this CharacterValue to every item from BillId 3 to 9, so all seven items
		/// carry the same characteristic text.
		/// </summary>
		const string Feature = "混凝土强度等级:C30; 混凝土拌和料要求:商品混凝土; 部位:基础底板及地梁";

		// 土建 (A1): seven items tall enough to need a second page; the first three carry a priced,
		// an unpriced and a provisional priced main material (its name with an apostrophe).
		static BillData Civil()
		{
			// Row 10 is the only one given BillAttrib "模"; the first test expects no row with that
			// attribute in the distributed document.
			BillData bd = Docs.Bill(
				new object[] { 1, "1", "", "分部分项工程" },
				new object[] { 2, "2", "", "土建工程" },
				new object[] { 3, "m3", "010401001001", "带形基础" },
				new object[] { 4, "m3", "010402001001", "矩形柱" },
				new object[] { 5, "m3", "010403001001", "矩形梁" },
				new object[] { 6, "m3", "010404001001", "直形墙" },
				new object[] { 7, "m3", "010405001001", "有梁板" },
				new object[] { 8, "m3", "010405003001", "平板" },
				new object[] { 9, "m3", "010406001001", "直形楼梯" },
				new object[] { 10, "m2", "010401001001", "基础模板", "模" });
			// Only BillIds 3 through 9 get a characteristic; the two heads and row 10 get none.
			for (int id = 3; id <= 9; id++)
				Docs.Add(bd.CharacterTable, "BillId", id, "CharacterName", "特征", "CharacterValue", Feature);
			// A priced main material: Material sets bFixedPrice to true, and the first test
			// expects a PrjRCJPrice row with BillCode A1.
			Material(bd, 3, "商品砼C30", 410.0, false);
			// Price 0 makes bFixedPrice false; the first test expects this material in PrjMajorRCJ
			// with RowNum "A1.1" instead of PrjRCJPrice.
			Material(bd, 4, "钢筋", 0.0, false);
			// Provisional (bDZCL) and priced; the first test expects it in PrjRCJPrice with an
			// empty BillCode, its apostrophe intact.
			Material(bd, 5, "进口石材2'", 5200.0, true);
			return bd;
		}

		/// <summary>
		/// Adds one MajorRCJTable row keyed by billId, with code "C" + billId (billId 3 gives
		/// "C3"), unit t and amount 2. It copies the name and price onto the bill row's BillMRCJ,
		/// MMatPrice and bFixedPrice so both tables agree. A row with that BillId must already
		/// exist, or the [0] index throws.
		/// </summary>
		static void Material(BillData bd, int billId, string name, double price, bool dzcl)
		{
			Docs.Add(bd.MajorRCJTable, "BillId", billId, "MajorRCJInfoID", billId, "MajorRCJCode", "C" + billId,
				"MajorRCJName", name, "MajorRCJDescription", "", "MajorRCJUnits", "t", "Price", price, "Amount", 2.0,
				"bFixedPrice", price != 0, "bDZCL", dzcl, "MajorRCJAttrib", "材料");
			DataRow r = bd.BillTable.Select("BillId=" + billId)[0];
			r["BillMRCJ"] = name;
			r["MMatPrice"] = price;
			r["bFixedPrice"] = price != 0;
		}

		/// <summary>
		/// Project 1 starts undistributed, with civilDoc as BillDataID 1 (code A1) and otherDoc as
		/// BillDataID 2 (code A2), both flagged IsDistributed false.
		/// </summary>
		static string Project(string civilDoc, string otherDoc)
		{
			return Db.Lay("Project", string.Format("insert into prjs(prjid,prjMethodMode,prjDistributed) values(1,0,false);"
				+ "insert into prjBillData(prjid,BillDataID,Dtxmid,BillDataCode,BillDataName,IsDistributed,BillDataDoc) values"
				+ "(1,1,0,'A1','土建',false,'{0}'),(1,2,0,'A2','安装',false,'{1}');", civilDoc, otherDoc));
		}

		/// <summary>
		/// Db.Values joins the first column over all matching rows with ",", so exactly one
		/// prjBillData row must match billDataId.
		/// </summary>
		static BillData Stored(string file, int billDataId)
		{
			BillData bd = new BillData();
			bd.LoadFromZipString(Db.Values(file, "select BillDataDoc from prjBillData where BillDataID=" + billDataId));
			return bd;
		}

		[Fact]
		public void DistributeProjectPagesEveryBillAndWritesTheMainMaterials()
		{
			BillData other = Docs.Bill(new object[] { 1, "1", "", "分部分项工程" }, new object[] { 2, "2", "", "给排水" },
				new object[] { 3, "m", "030801001001", "镀锌钢管" });
			// The civil document goes in as do_ZipStr output and the installation one as raw
			// XmlData, so both stored forms pass through distribution.
			string file = Project(Libs.do_ZipStr(Civil().XmlData), other.XmlData);
			Db.Exec(file, "insert into PrjRCJPrice(PrjID,PrjRCJPriceID,Name,SpecName,Units,Price,bFixedPrice,bDZCL)"
				+ " values(2,1,'进口石材2''','','t',999,1,1);");

			Assert.True(new ProjectDistribution { MDBFileName = file }.DistributeProject(1));

			BillData civil = Stored(file, 1);
			Assert.True(civil.IsDistributed);
			// Seven items fill two pages; each footer pairs the code A1 with the page numbering.
			Assert.Equal(2, civil.PageTable.Rows.Count);
			Assert.Equal("A1.1/1", civil.PageTable.Rows[0]["PageFooter"]);
			Assert.Equal("A1.1/2", civil.PageTable.Rows[1]["PageFooter"]);
			Assert.Equal("土建工程", civil.PageTable.Rows[1]["PagePartName"]);
			// The empty entries between item names are the rows each item's characteristic text
			// takes up below its name.
			Assert.StartsWith("分部分项工程|土建工程|带形基础||||矩形柱|", Docs.Column(civil, "BillName", 1));
			// The part head repeats at the top of the second page with "(续)" appended.
			Assert.StartsWith("分部分项工程|土建工程(续)|直形楼梯|", Docs.Column(civil, "BillName", 2));
			// Two pages of 30 rows each, as set by InitNewBill(30) in Docs.Bill: 2 × 30 = 60 rows.
			Assert.Equal(60, civil.BillTable.Rows.Count);
			Assert.Empty(civil.BillTable.Select("BillAttrib='模'"));
			Assert.Equal(3, civil.MajorRCJTable.Rows.Count);
			Assert.Equal(5200.0, civil.MajorRCJTable.Select("BillId=5")[0]["Price"]);

			BillData installation = Stored(file, 2);
			Assert.True(installation.IsDistributed);
			Assert.Equal("A2.1/1", Assert.Single(installation.PageTable.Select())["PageFooter"]);

			Assert.Equal("True", Db.Values(file, "select prjDistributed from prjs"));
			Assert.Equal("True,True", Db.Values(file, "select IsDistributed from prjBillData"));
			// Ordered by PrjRCJPriceID: the priced material with BillCode A1, then the provisional
			// one with an empty BillCode, hence the double space.
			Assert.Equal("商品砼C30 A1 False,进口石材2'  True", Db.Values(file, "select Name||' '||BillCode||' '||"
				+ "(case when bDZCL then 'True' else 'False' end) from PrjRCJPrice where PrjID=1 order by PrjRCJPriceID"));
			Assert.Equal("钢筋 A1.1", Db.Values(file, "select Name||' '||RowNum from PrjMajorRCJ"));
		}

		/// <summary>
		/// Covers two inputs distribution must skip: a document already flagged IsDistributed, and
		/// an empty BillDataDoc.
		/// </summary>
		[Fact]
		public void DistributeProjectLeavesDistributedAndEmptyBillsAsTheyAre()
		{
			BillData paged = Docs.Bill(new object[] { 1, "m3", "010401001001", "带形基础" });
			paged.IsDistributed = true;
			string file = Project(paged.XmlData, "");

			Assert.True(new ProjectDistribution { MDBFileName = file }.DistributeProject(1));
			// An equal XmlData shows that the distributed document is stored back unchanged.
			Assert.Equal(paged.XmlData, Stored(file, 1).XmlData);
			// The empty document stays an empty string rather than being replaced by a new
			// document.
			Assert.Equal("", Db.Values(file, "select BillDataDoc from prjBillData where BillDataID=2"));
		}

		/// <summary>
		/// The tree is root, one part and 20 items, and FitToPage gets 29 lines to fill. The part
		/// keeps its first 14 items, and a new continuation node holding the remaining 6 (14 + 6 =
		/// 20) is hung under root.
		/// </summary>
		[Fact]
		public void FitToPageSplitsANodeTallerThanAPageWithAContinuationRow()
		{
			// 21 rows: the part head (BillId 1), then items BillId 2 to 21 named "项目1" to "项目20".
			object[][] rows = new object[21][];
			rows[0] = new object[] { 1, "2", "", "土建工程" };
			for (int i = 1; i < rows.Length; i++)
				rows[i] = new object[] { i + 1, "m3", "", "项目" + i };
			BillData bd = Docs.Bill(rows);
			BillNode root = new BillNode(null, 40, 30);
			BillNode part = new BillNode(bd.BillTable.Rows[0], 40, 30);
			root.AddSubNode(part);
			for (int i = 1; i < rows.Length; i++)
			{
				// Every item gets a BillDescription before its node is built from the row.
				bd.BillTable.Rows[i]["BillDescription"] = "说明";
				part.AddSubNode(new BillNode(bd.BillTable.Rows[i], 40, 30));
			}
			ArrayList ar = new ArrayList();
			root.GetMiniBlockList(ar);

			new ProjectDistribution().FitToPage(ar, 29);

			Assert.Equal(2, ar.Count);
			BillNode rest = (BillNode)ar[1];
			Assert.Equal("土建工程(续)", rest.Lines[0]);
			// The continuation node is a sibling of part under the same root, not a child of part.
			Assert.Same(root, rest.parentNode);
			Assert.Equal(14, part.Count);
			Assert.Equal(6, rest.Count);
			// The first item carried over is "项目15", the one after the 14 that stayed.
			Assert.Equal("项目15", rest[0].Lines[0]);
		}

		/// <summary>
		/// Lays the node at row 0 of a fresh 30-row page with the flag false and reads four columns
		/// of page 1. Stripping "\r" and the trailing "|" removes the unused rows below the node,
		/// so "带形基础|||…" compares as "带形基础".
		/// </summary>
		static string[] Columns(BillNode node)
		{
			BillData page = new BillData();
			page.InitNewBill(30);
			node.PutDataToPage(page.PageTable.Rows[0], 0, false);
			string[] columns = { "BillName", "BillCharacter", "BillWorkInfo", "BillMRCJ" };
			return System.Array.ConvertAll(columns, c => Docs.Column(page, c, 1).Replace("\r", "").TrimEnd('|'));
		}

		[Fact]
		public void BillNodeExLaysOutCharacteristicsWorkContentAndTheMainMaterial()
		{
			BillData bd = Docs.Bill(new object[] { 3, "m3", "010401001001", "带形基础" },
				new object[] { 4, "m3", "0104", "矩形柱" }, new object[] { 5, "t", "", "钢筋" });
			Docs.Add(bd.CharacterTable, "BillId", 3, "CharacterName", "强度", "CharacterValue", "C30");
			Docs.Add(bd.CharacterTable, "BillId", 3, "CharacterName", "部位");
			Docs.Add(bd.WorkInfoTable, "BillId", 3, "WorkContent", "浇捣", "WorkDescription", "养护");
			Docs.Add(bd.MajorRCJTable, "BillId", 3, "MajorRCJUnits", "t");
			Docs.Add(bd.CharacterTable, "BillId", 4, "CharacterName", "部位");
			// Sorting by BillId makes r[0], r[1] and r[2] the rows with BillId 3, 4 and 5.
			DataRow[] r = bd.BillTable.Select("", "BillId");
			r[0]["OriginCode"] = "010401001001"; r[0]["BillMRCJ"] = "商品砼"; r[0]["MMatPrice"] = 12.5; r[0]["bFixedPrice"] = true;
			r[1]["BillMRCJ"] = "石材"; r[1]["MMatPrice"] = 12.0; r[1]["bNeedFx"] = true;
			r[2]["BillMRCJ"] = "钢筋"; r[2]["MMatPrice"] = 0.0; r[2]["bFx"] = true; r[2]["bNeedFx"] = false;

			// The empty characteristic value still prints as "部位:". The fixed price prints as
			// "指定单价:" with 12.5 and the unit t taken from the MajorRCJ row.
			Assert.Equal(new string[] { "带形基础", "强度:C30; 部位:", "浇捣:养护", "指定单价:|商品砼|12.5元/t" },
				Columns(new BillNodeEx(r[0], 20, 30)));
			// The short code "0104" and no characteristics give empty columns. bNeedFx adds
			// "要求分析:". With bFixedPrice unset the price shows as "暂定单价:", and it has no unit
			// because BillId 4 has no MajorRCJ row.
			Assert.Equal(new string[] { "矩形柱", "", "", "要求分析:|暂定单价:|石材|12" },
				Columns(new BillNodeEx(r[1], 20, 30)));
			// A zero price gives "要求报价:" in place of a price line.
			Assert.Equal("要求分析:|要求报价:|钢筋", Columns(new BillNodeEx(r[2], 20, 30))[3]);

			BillNode root = new BillNodeEx(null, 20, 30);
			root.AddSubNode(new BillNodeEx(r[1], 20, 30));
			root.AddSubNode(new BillNodeEx(r[2], 20, 30));
			BillData page = new BillData();
			page.InitNewBill(30);
			// With the flag true, the root reports 6 for its two children laid from row 0.
			Assert.Equal(6, root.PutDataToPage(page.PageTable.Rows[0], 0, true));
		}

		/// <summary>
		/// The code splits into a prefix, nine characters of code and a three-character serial. The
		/// expected prefix is the longest one before the twelve-digit tail: "沪水措", "沪措" or "沪". A
		/// code too short for that ("0104") comes back whole in c9, with an empty prefix and
		/// serial.
		/// </summary>
		[Fact]
		public void PharseCodeStripsTheLongestPrefix()
		{
			string pre, c9, serial;
			BillNodeEx.pharseCode("沪水措011701001002", out pre, out c9, out serial);
			Assert.Equal(new string[] { "沪水措", "011701001", "002" }, new string[] { pre, c9, serial });
			BillNodeEx.pharseCode("沪措011701001002", out pre, out c9, out serial);
			Assert.Equal(new string[] { "沪措", "011701001", "002" }, new string[] { pre, c9, serial });
			BillNodeEx.pharseCode("沪010401001001", out pre, out c9, out serial);
			Assert.Equal(new string[] { "沪", "010401001", "001" }, new string[] { pre, c9, serial });
			BillNodeEx.pharseCode("0104", out pre, out c9, out serial);
			Assert.Equal(new string[] { "", "0104", "" }, new string[] { pre, c9, serial });
		}

		[Fact]
		public void BillNodeMethodLaysMeasureItemsOntoAPageInTwoColumns()
		{
			BillData bd = Docs.Bill(new object[] { 1, "1", "", "通用措施项目" },
				new object[] { 2, "项", "", "安全文明施工" }, new object[] { 3, "项", "", "夜间施工" });
			bd.BillTable.Rows[1]["BillDescription"] = "环境保护、文明施工、安全施工";
			BillNode root = new BillNodeMethod(null, 20, 30);
			BillNode group = new BillNodeMethod(bd.BillTable.Rows[0], 20, 30);
			root.AddSubNode(group);
			group.AddSubNode(new BillNodeMethod(bd.BillTable.Rows[1], 20, 30));
			group.AddSubNode(new BillNodeMethod(bd.BillTable.Rows[2], 20, 30));
			ArrayList ar = new ArrayList();
			root.GetMiniBlockList(ar);
			// A group and its two items form one block, returned as the group node itself.
			Assert.Same(group, Assert.Single(ar));

			BillData page = new BillData();
			page.InitNewBill(30);
			Assert.Equal(3, group.PutDataToPage(page.PageTable.Rows[0], 0, true));
			// The item names go in the even offsets, each followed by a row for its wrapped
			// description.
			Assert.StartsWith("通用措施项目|安全文明施工||夜间施工||", Docs.Column(page, "BillName", 1));
			// The description is split across two rows at a "、".
			Assert.StartsWith("|环境保护、文明施工、|安全施工||", Docs.Column(page, "BillDescription", 1));
			Assert.StartsWith("1|2||3|", Docs.Column(page, "BillId", 1));
		}
	}
}
