/*
 * Tests DAhelper on a project database laid down by Db.Lay from an insert script, reached through
 * a ProjectDistribution's sysConn and made with 1, which ClearDZCL expects as the project whose
 * rows go.
 */
using bill.dataAccess.Tools;
using Xunit;

namespace TransLib.Tests
{
	public class DAhelperTests
	{
		static DAhelper Helper(string rows, out string file)
		{
			file = Db.Lay("Project", rows);
			ProjectDistribution pd = new ProjectDistribution { MDBFileName = file };
			return new DAhelper(pd.sysConn, 1);
		}

		[Fact]
		public void GetMaxIDIsOneOnAnEmptyTableAndOnePastTheHighestOtherwise()
		{
			string file;
			DAhelper dh = Helper("", out file);
			ProjectDistribution pd = new ProjectDistribution { MDBFileName = file };
			Assert.Equal(1, dh.GetMaxID(pd.sysConn, "prjMethod", "prjMethodID"));
			Db.Exec(file, "insert into prjMethod(prjid,prjMethodID) values(1,7),(2,41);");
			// Rows of two projects, IDs 7 and 41, give 42: the maximum is taken over the whole
			// table.
			Assert.Equal(42, dh.GetMaxID(pd.sysConn, "prjMethod", "prjMethodID"));
		}

		[Fact]
		public void GetDtxmMethodRowNumFindsTheTopRowOfTheUnit()
		{
			string file;
			DAhelper dh = Helper("insert into prjMethod(prjid,prjMethodID,RowNum,Levels,Attrib) values"
				+ "(1,1,'1',1,'0'),(1,2,'2',1,'5'),(1,3,'2.1',2,'5'),(2,4,'3',1,'6');", out file);
			Assert.Equal("2", dh.GetDtxmMethodRowNum(1, 5));
			// The only Attrib '6' row belongs to prjid 2, so "" comes back; for 5 the level 1 row
			// "2" is expected rather than "2.1".
			Assert.Equal("", dh.GetDtxmMethodRowNum(1, 6));
		}

		[Fact]
		public void ClearDZCLEmptiesOnlyTheProjectsPriceTables()
		{
			string file;
			DAhelper dh = Helper("insert into PrjRCJPrice(PrjID,PrjRCJPriceID) values(1,1),(2,2);"
				+ "insert into PrjMajorRCJ(PrjID,PrjMajorRCJID) values(1,1),(2,2);", out file);
			dh.ClearDZCL();
			Assert.Equal("2", Db.Values(file, "select PrjID from PrjRCJPrice"));
			Assert.Equal("2", Db.Values(file, "select PrjID from PrjMajorRCJ"));
			Assert.Equal(1, dh.ExecuteScalar("select count(*) from PrjRCJPrice"));
		}

		[Fact]
		public void ExecuteScalarBindsItsArgumentsInOrderAndCountsAsInt()
		{
			string file;
			DAhelper dh = Helper("insert into prjMethod(prjid,prjMethodID,BillCode,Attrib) values"
				+ "(1,1,'A1','自动模板'),(1,2,'A1','值'),(1,3,'B''2','自动模板');", out file);
			Assert.Equal(1, dh.ExecuteScalar("select count(*) from prjMethod where BillCode=? and Attrib=?", "A1", "自动模板"));
			// The quote in B'2 needs no escaping because the value is bound to its "?"
			// placeholder; count(*) arrives as Int32, so it equals the int 1.
			Assert.Equal(1, dh.ExecuteScalar("select count(*) from prjMethod where BillCode=? and Attrib=?", "B'2", "自动模板"));
		}
	}
}
