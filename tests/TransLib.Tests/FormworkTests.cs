using bill.dataAccess.Tools;
using Bill.Common.Data;
using Xunit;

namespace TransLib.Tests
{
	public class FormworkTests
	{
		static string Formwork()
		{
			return Docs.Bill(new object[] { 1, "1", "", "分部分项工程" }, new object[] { 2, "2", "", "混凝土工程" },
				new object[] { 3, "m3", "010401001001", "带形基础" }, new object[] { 4, "m2", "010401001001", "基础模板", "模" },
				new object[] { 5, "m3", "010403001001", "矩形梁" }, new object[] { 6, "m2", "010403001001", "梁模板", "模" },
				new object[] { 7, "m2", "010404001001", "墙模板", "模" }).XmlData;
		}

		static ProjectDistribution Project(out string file)
		{
			string plain = Docs.Bill(new object[] { 1, "m", "030801001001", "镀锌钢管" }).XmlData;
			file = Db.Lay("Project", string.Format("insert into prjs(prjid,prjMethodMode) values(1,0);"
				+ "insert into dtxm values(1,5,'1#楼');"
				+ "insert into prjBillData(prjid,BillDataID,Dtxmid,BillDataCode,BillDataName,BillDataDoc) values"
				+ "(1,1,5,'A1','土建','{0}'),(1,2,0,'A2','安装','{1}');", Bill.Utils.Libs.do_ZipStr(Formwork()), plain));
			return new ProjectDistribution { MDBFileName = file };
		}

		const string Methods = "select RowNum||' '||Levels||' '||Name||' '||ifnull(BillCode,'')||' '||ifnull(Attrib,'') from prjMethod order by RowNum";

		const string Catalog = "1 1 整体措施  0,1.1 1 安装 A2 ,2 1 1#楼  5,2.1 2 土建 A1 ,";

		[Fact]
		public void ExecuteWritesTheFormworkRowsUnderTheirCategories()
		{
			string file;
			ProjectDistribution pd = Project(out file);

			// The catalog comes first, then group 2.2 with categories at level 3 and one "自动模板"
			// row per formwork item under its category. Category 2.2.4 has no item.
			Assert.True(new AutoGenMethodMB(pd.sysConn, 1).Execute());

			Assert.Equal(Catalog + "2.2 2 砼及现浇砼模板及支架  模板,"
				+ "2.2.1 3 基础 A1 值,2.2.1.1 4 基础模板 A1 自动模板,2.2.2 3 柱、梁、板 A1 值,2.2.2.1 4 梁模板 A1 自动模板,"
				+ "2.2.3 3 墙板 A1 值,2.2.3.1 4 墙模板 A1 自动模板,2.2.4 3 其他 A1 值", Db.Values(file, Methods));
			Assert.Equal("True,True,True", Db.Values(file, "select bValueMX from prjMethod where Attrib='自动模板'"));

			// Running Execute again leaves 12 rows (4 catalog rows plus 8 formwork rows), so
			// nothing is added twice.
			new AutoGenMethodMB(pd.sysConn, 1).Execute();
			Assert.Equal("12", Db.Values(file, "select count(*) from prjMethod"));
		}

		[Fact]
		public void ExecuteUnderAPrefixReplacesOnlyItsAutoRows()
		{
			string file;
			ProjectDistribution pd = Project(out file);
			Db.Exec(file, "insert into prjMethod(prjid,prjMethodID,RowNum,Name,Levels,BillCode,Attrib) values"
				+ "(1,1,'3.1.1.1','旧模板',3,'A1','自动模板'),(1,2,'3.1.2.1','手工模板',3,'A1','值');");

			// Under the prefix "3.1", the old automatic row is replaced and the manual "值" row is
			// kept. The new beam row is numbered after it as 3.1.2.2.
			Assert.True(new AutoGenMethodMB(pd.sysConn, 1).Execute("3.1", 3, Formwork(), "A1"));

			Assert.Equal("3.1.1.1 3 基础模板 A1 自动模板,3.1.2.1 3 手工模板 A1 值,3.1.2.2 3 梁模板 A1 自动模板,"
				+ "3.1.3.1 3 墙模板 A1 自动模板", Db.Values(file, Methods));
		}

		[Fact]
		public void CheckDistributeHlpReportsBillsWhoseFormworkIsNotExtracted()
		{
			string file;
			ProjectDistribution pd = Project(out file);
			string msg;
			// Before formwork is extracted, the check fails and names the civil document in its
			// message.
			Assert.False(new CheckDistributeHlp(pd.sysConn, 1).Execute(out msg));
			Assert.Equal("分部分项清单:\"土建\"\t没有提取混凝土模板", msg);
			Assert.False(new CheckDistributeHlp(pd.sysConn, 1).Execute(1, out msg));
			// The overload given 1 puts the building name "1#楼" in front of the message; given 2,
			// the check passes.
			Assert.Equal("单体:1#楼分部分项清单:\"土建\"\t没有提取混凝土模板", msg);
			Assert.True(new CheckDistributeHlp(pd.sysConn, 1).Execute(2, out msg));

			new AutoGenMethodMB(pd.sysConn, 1).Execute();
			Assert.True(new CheckDistributeHlp(pd.sysConn, 1).Execute(out msg));
			Assert.Equal("", msg);
			Assert.True(new CheckDistributeHlp(pd.sysConn, 1).Execute(1, out msg));

			// With prjMethodMode 1 and no method rows, the check passes for project 1 but still
			// fails for project 2.
			Db.Exec(file, "update prjs set prjMethodMode=1; delete from prjMethod;");
			Assert.True(new CheckDistributeHlp(pd.sysConn, 1).Execute(out msg));
			Assert.False(new CheckDistributeHlp(pd.sysConn, 2).Execute(out msg));
		}

		[Fact]
		public void FixAllAddsTheMissingUnitAndBillRowsOnce()
		{
			string file;
			ProjectDistribution pd = Project(out file);
			// A head row at level 0 already exists; after FixAll runs twice it appears once, at
			// level 1, with the unit and bill rows added only once.
			Db.Exec(file, "insert into prjMethod(prjid,prjMethodID,dtxmid,RowNum,Name,Levels,Attrib) values(1,1,0,'1','整体措施',0,'0');");
			FixMethodCatalogCmd cmd = new FixMethodCatalogCmd(pd.sysConn, 1);
			cmd.FixAll(1);
			cmd.FixAll(1);
			Assert.Equal(Catalog.TrimEnd(','), Db.Values(file, Methods));
		}
	}
}
