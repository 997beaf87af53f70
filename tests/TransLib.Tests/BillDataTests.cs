/*
 * Checks BillData and its helpers on small documents: merging a paged document back to one page
 * with formwork rows, numbering formwork rows by category, copying bill rows between documents,
 * compressed XmlData, the old-file conversion and the Amount × Price rule.
 */
using System;
using System.Data;
using Bill.Common.Data;
using Bill.Utils;
using bill.dataAccess.Tools;
using Xunit;

namespace TransLib.Tests
{
	public class BillDataTests
	{
		/// <summary>
		/// Page 2 repeats heads 1 and 2, the second as 土建(续), before a new beam; the merged page is
		/// expected to hold each head once, the edited name 满堂基础 C30 back as 满堂基础, and each coded
		/// item followed by its formwork row marked 模.
		/// </summary>
		[Fact]
		public void UnDistributeBillDocMergesThePagesAndPutsTheFormworkRowsBack()
		{
			BillData bd = Docs.Bill(
				new object[] { 1, "1", "", "分部分项工程" },
				new object[] { 2, "2", "", "土建" },
				new object[] { 3, "m3", "010401001001", "满堂基础" },
				new object[] { null, null, "", "" });
			bd.IsDistributed = true;
			bd.BillTable.Rows[2]["BillName"] = "满堂基础 C30";
			bd.PageTable.Rows[0]["PagePartName"] = "土建";
			Docs.Add(bd.PageTable, "PageId", 2);
			Docs.Add(bd.BillTable, "PageId", 2, "OrderCode", 0, "BillId", 1, "Units", "1", "BillName", "分部分项工程",
				"BillOriginName", "分部分项工程");
			Docs.Add(bd.BillTable, "PageId", 2, "OrderCode", 1, "BillId", 2, "Units", "2", "BillName", "土建(续)",
				"BillOriginName", "土建");
			Docs.Add(bd.BillTable, "PageId", 2, "OrderCode", 2, "BillId", 4, "Units", "m3", "Code", "010403001001",
				"BillName", "矩形梁", "BillOriginName", "矩形梁");

			// Formwork rows match items by Code; the row with an empty code matches none, so 无编码
			// is not expected.
			DataTable mb = new DataTable();
			mb.Columns.Add("Code"); mb.Columns.Add("Name"); mb.Columns.Add("Units"); mb.Columns.Add("Amount", typeof(double));
			mb.Rows.Add("010401001001", "基础模板", "m2", 12);
			mb.Rows.Add("010403001001", "梁模板", "m2", 5);
			mb.Rows.Add("", "无编码", "m2", 1);

			BillData result = new BillData();
			result.XmlData = UnDistributeHlp.UnDistributeBillDoc(bd.XmlData, mb.Select());

			Assert.False(result.IsDistributed);
			Assert.Equal(1, result.PageTable.Rows.Count);
			Assert.Equal("分部分项工程|土建|满堂基础|基础模板|矩形梁|梁模板|", Docs.Column(result, "BillName", 1));
			Assert.Equal("|||模||模|", Docs.Column(result, "BillAttrib", 1));
			// Heads get no BillIdx; the four item rows, formwork ones included, are numbered 1 to
			// 4.
			Assert.Equal("||1|2|3|4|", Docs.Column(result, "BillIdx", 1));
			Assert.Empty(result.BillTable.Select("PageId<>1"));
		}

		[Fact]
		public void UnDistributeBillDocReturnsAnUndistributedDocumentAsItCame()
		{
			string doc = Docs.Bill(new object[] { 1, "m3", "010401001001", "满堂基础" }).XmlData;
			// Assert.Same requires the very string passed in, not an equal copy.
			Assert.Same(doc, UnDistributeHlp.UnDistributeBillDoc(doc, new DataRow[0]));
		}

		[Fact]
		public void DoSpecailRefusesWithoutADongle()
		{
			// Only that some exception is thrown is checked, not its type.
			Assert.ThrowsAny<Exception>(() => new TransSpecail().DoSpecail());
		}

		[Fact]
		public void GetHeadIdxFindsOnlyHeads()
		{
			BillData bd = Docs.Bill();
			// Positions, not IDs: HeadID "1" is row 0 and "4" row 3; "m3" and "" match no head.
			Assert.Equal(0, bd.GetHeadIdx("1"));
			Assert.Equal(3, bd.GetHeadIdx("4"));
			Assert.Equal(-1, bd.GetHeadIdx("m3"));
			Assert.Equal(-1, bd.GetHeadIdx(""));
		}

		[Fact]
		public void GetRowNumFilesEachItemUnderItsCategoryAfterTheRowsAlreadyThere()
		{
			DataTable methods = new DataTable();
			methods.Columns.Add("RowNum");
			methods.Rows.Add("3.1.1.2");
			methods.Rows.Add("3.1.1.7");
			// After "3.1.2." comes "1.5", which int.TryParse rejects, so c2 stays 1.
			methods.Rows.Add("3.1.2.1.5");
			methods.Rows.Add("3.1.10.9");
			int c1 = 1, c2 = 1, c3 = 1, c4 = 1;
			BillData.RefreshMBRowNum(methods, "3.1.1", ref c1);
			BillData.RefreshMBRowNum(methods, "3.1.2", ref c2);
			Assert.Equal(8, c1);
			Assert.Equal(1, c2);

			Assert.Equal("3.1.1.8", BillData.GetRowNum("010401003001", "3.1", ref c1, ref c2, ref c3, ref c4));
			// Expected to be filed by its 010402 part despite the leading 沪, taking c2's first
			// number.
			Assert.Equal("3.1.2.1", BillData.GetRowNum("沪010402001001", "3.1", ref c1, ref c2, ref c3, ref c4));
			Assert.Equal("3.1.2.2", BillData.GetRowNum("010403002001", "3.1", ref c1, ref c2, ref c3, ref c4));
			Assert.Equal("3.1.2.3", BillData.GetRowNum("010405001001", "3.1", ref c1, ref c2, ref c3, ref c4));
			Assert.Equal("3.1.3.1", BillData.GetRowNum("010404001001", "3.1", ref c1, ref c2, ref c3, ref c4));
			Assert.Equal("3.1.4.1", BillData.GetRowNum("010407001001", "3.1", ref c1, ref c2, ref c3, ref c4));
			// The first call raised c1 to 9, so this foundation item gets 9.
			Assert.Equal("3.1.1.9", BillData.GetRowNum("010401001001", "3.1", ref c1, ref c2, ref c3, ref c4));
		}

		[Fact]
		public void DeepCopyBillDataKeepsThePlaceAndCopiesTheChildRowsOnce()
		{
			BillData src = Docs.Bill(new object[] { 5, "m3", "010401001001", "满堂基础" });
			Docs.Add(src.CharacterTable, "BillId", 5, "CharacterName", "砼强度");
			Docs.Add(src.WorkInfoTable, "BillId", 5, "WorkContent", "浇捣");
			Docs.Add(src.MajorRCJTable, "BillId", 5, "MajorRCJName", "商品砼");
			Docs.Add(src.BillRCJ, "BillId", 5, "BillRCJName", "人工");
			Docs.Add(src.MajorRCJTable, "BillId", 6, "MajorRCJName", "钢筋");

			BillData dst = new BillData();
			dst.InitNewBill(30);
			dst.NewPage();
			// InitNewBill(30) and NewPage give two pages of 30 blank rows; child row 3 of page 1
			// has OrderCode 3.
			DataRow onPage1 = dst.PageTable.Rows[0].GetChildRows("PageBillRelation")[3];
			DataRow onPage2 = dst.PageTable.Rows[1].GetChildRows("PageBillRelation")[0];
			BillData.DeepCopyBillData(src.BillTable.Rows[0], onPage1);
			// The second copy finds BillId 5 already in dst's BillTable, so no child rows are
			// added again and each count stays 1.
			BillData.DeepCopyBillData(src.BillTable.Rows[0], onPage2);

			Assert.Equal("满堂基础", onPage2["BillName"]);
			Assert.Equal(5, onPage2["BillId"]);
			Assert.Equal(new object[] { 1, 3, 2, 0 }, new object[] { onPage1["PageId"], onPage1["OrderCode"], onPage2["PageId"], onPage2["OrderCode"] });
			Assert.Equal(1, dst.CharacterTable.Rows.Count);
			Assert.Equal(1, dst.WorkInfoTable.Rows.Count);
			Assert.Equal(1, dst.BillRCJ.Rows.Count);
			// Only BillId 5's material comes over; 钢筋 belongs to BillId 6.
			Assert.Equal("商品砼", Assert.Single(onPage2.GetChildRows("BillMajorRCJRelation"))["MajorRCJName"]);
		}

		[Fact]
		public void XmlDataSurvivesCompressionAndLoadFromZipStringTakesPlainXmlToo()
		{
			BillData bd = Docs.Bill(new object[] { 5, "m3", "010401001001", "满堂基础" });
			Docs.Add(bd.MajorRCJTable, "BillId", 5, "MajorRCJName", "商品砼", "Price", 410.5);
			string xml = bd.XmlData;
			string zip = Libs.do_ZipStr(xml);
			Assert.NotEqual(xml, zip);
			// XML is not Base64, so do_UnZipStr fails to "" and LoadFromZipString falls back to
			// reading the text as plain XML.
			Assert.Equal("", Libs.do_UnZipStr(xml));

			foreach (string stored in new string[] { zip, xml })
			{
				BillData loaded = new BillData();
				loaded.LoadFromZipString(stored);
				Assert.Equal(xml, loaded.XmlData);
				Assert.Equal(410.5, loaded.BillTable.Rows[0].GetChildRows("BillMajorRCJRelation")[0]["Price"]);
			}
		}

		[Fact]
		public void ConvertbNeedFxTakesBFxAndMarksTheVersion()
		{
			BillData bd = Docs.Bill(new object[] { 1, "m3", "", "a" }, new object[] { 2, "m3", "", "b" });
			bd.BillDataProperty.Rows[0]["BillFileVersion"] = DBNull.Value;
			bd.BillTable.Rows[0]["bFx"] = true;
			// A DBNull value writes no element, so the version's presence in the XML shows the
			// conversion.
			Assert.DoesNotContain("BillFileVersion", bd.XmlData);

			BillData.ConvertbNeedFx(bd);
			Assert.Equal(true, bd.BillTable.Rows[0]["bNeedFx"]);
			Assert.Equal(false, bd.BillTable.Rows[1]["bNeedFx"]);
			Assert.Contains("BillFileVersion", bd.XmlData);
		}

		[Fact]
		public void RulesKeepTotalAtAmountTimesPriceUntilDisconnected()
		{
			BillData bd = Docs.Bill(new object[] { 1, "m3", "", "a" });
			DataRow r = bd.BillTable.Rows[0];
			r["Amount"] = 2.5;
			r["Price"] = 40.0;
			Assert.Equal(100.0, r["Total"]);
			bd.DisconnectRules();
			r["Price"] = 50.0;
			// Disconnected, Price 50 leaves Total at 100 rather than 125.
			Assert.Equal(100.0, r["Total"]);
		}
	}
}
