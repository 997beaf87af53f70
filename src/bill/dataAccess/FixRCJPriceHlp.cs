/*
 * Copies the prices of provisional materials (bill rows flagged bDZCL) into the project's price
 * tables, and pulls back prices the project already holds. Execute runs ExecuteDZCL, which makes
 * two passes over MajorRCJTable of the BillData given to the constructor. Rows with a non-zero
 * Price are matched against PrjRcjPrice, and rows with a zero Price against prjMajorRCJ, in both
 * cases on name, spec and units. A match writes the stored values back onto the bill row and its
 * parent row; no match inserts a new project row. The connection passed to the constructor is
 * disposed at the end of a full run.
 */
using System;
using System.Data.OleDb;
using Bill.Common.Data;
using System.Threading;

namespace bill.dataAccess
{
	/// <summary>
	/// 将分析出来的 单价数据处理成数据库中的人材机单价数据.
	/// </summary>
	public class FixRCJPriceHlp
	{
		private System.Data.OleDb.OleDbConnection conn;
		private int prjid;
		private string  billcode;
		private string billdoc;
		private int billid;
		private BillData m_bd;

		public FixRCJPriceHlp(System.Data.OleDb.OleDbConnection Aconn,
			int Aprjid, int Abillid, string Abillcode, BillData Abd)
		{
			conn = Aconn;
			prjid = Aprjid;
			billid = Abillid;
			billcode = Abillcode;
			m_bd = Abd;
		}

		/// <summary>
		/// Doubles single quotes so the value can sit inside a quoted DataTable.Select literal,
		/// e.g. a'b becomes a''b; null gives an empty string.
		/// </summary>
		internal static string EscapeFilter(object value)
		{
			return value == null ? "" : value.ToString().Replace("'", "''");
		}

		//处理暂估材料
		private void ExecuteDZCL()
		{
			BillData thisbd = m_bd;
			// An empty bill table returns before any query runs, and the connection stays open.
			if (thisbd.MajorRCJTable.Rows.Count==0)
				return;
			
			//增加与修改暂估材料
			System.Data.DataRow[] mrcjRows =  thisbd.MajorRCJTable.Select(String.Format("{0}<>0 and bDZCL=true","Price"));

			OleDbCommand prc = new OleDbCommand("",conn);
			prc.CommandText = "Select max(PrjRCJPriceID) from PRJRCJPrice";
			int rcjid=0;
			// New IDs continue from the table's current maximum; when the table is empty the
			// scalar is DBNull, the cast throws, counting starts from 0 and the first inserted ID
			// is 1.
			try {rcjid = (int)prc.ExecuteScalar();}catch{}
			int rcjRowNo=0;
			System.Data.DataSet ds = new System.Data.DataSet();
			// Only this project's provisional-material rows are loaded, so the match below sees
			// only those; the command builder supplies the insert command that Update uses.
			OleDbDataAdapter da = new OleDbDataAdapter ("Select * from PrjRcjPrice where bDZCL=true and PrjID=?",conn);
			da.SelectCommand.Parameters.AddWithValue("@PrjID", prjid);
			OleDbCommandBuilder cb = new OleDbCommandBuilder (da);
			da.Fill(ds,"prjRcjPrice");

			ReaderWriterLock locker = new ReaderWriterLock();
			locker.AcquireWriterLock( -1 );
			try
			{
				System.Data.DataTable t = ds.Tables[0];
				string s;
				foreach (System.Data.DataRow dr in mrcjRows)
				{
					s = String.Format("{0}='{1}' and {2}='{3}' and {4}='{5}'",
						"Name", EscapeFilter(dr["MajorRCJName"]),
						"SpecName", EscapeFilter(dr["MajorRCJDescription"]),
						"Units", EscapeFilter(dr["MajorRCJUnits"]));
				
					System.Data.DataRow[] r = t.Select(s, "");
					
					//已经有这个记录了
					if ( r!=null && r.Length>0)
					{
						// An existing project price wins: it overwrites the bill row's price and
						// fixed flag, and the parent row's MMatPrice is kept in step.
						dr["Price"] = r[0]["Price"];
						dr["bFixedPrice"] = r[0]["bFixedPrice"];
						System.Data.DataRow prow = dr.GetParentRow("BillMajorRCJRelation");
						if (prow !=null)
						{
							prow["MMatPrice"] = r[0]["Price"];
							prow["bFixedPrice"] = r[0]["bFixedPrice"];
						}
					}
						//插入行
					else 
					{
						rcjid ++;
						rcjRowNo ++;

						System.Data.DataRow tr = ds.Tables[0].NewRow();
						tr["PrjID"] = prjid;
						tr["PrjRCJPriceID"] = rcjid;
						// RowNum is the bill code plus a counter that runs separately in each
						// pass, e.g. bill code 5 and the third new row give 5.3.
						tr["RowNum"] = billcode+"."+rcjRowNo.ToString();
						tr["BillCode"] = "";
						tr["BillRowCode"] = "";
						tr["Code"] = dr["MajorRCJCode"];
						tr["Name"] = dr["MajorRCJName"];
						tr["SpecName"] =dr["MajorRCJDescription"];
						tr["Units"] = dr["MajorRCJUnits"];
						tr["Attrib"]  = dr["MajorRCJAttrib"];
						tr["SrcAttrib"] =String.Format("{0}.{1}",billid,dr["MajorRCJInfoID"]);
						tr["Price"] = dr["Price"];
						tr["Amount"] = dr["Amount"];
						tr["FBType"] = dr["MajorRCJFBType"];
						tr["FBPerson"] =dr["MajorRCJFBPerson"];
						tr["bFixedPrice"] = dr["bFixedPrice"];
						tr["bDZCL"] = true;
						tr["BasicListID"] = dr["BasicListID"];
						ds.Tables[0].Rows.Add(tr);
					}
				}
				// Saves the new price rows before the second table is filled into the same
				// DataSet.
				da.Update(ds,"prjRcjPrice");


			//处理与用户选用的暂估材料设置为0的项
				mrcjRows =  thisbd.MajorRCJTable.Select(String.Format("{0}=0 and bDZCL=true","Price"));
			
				prc.CommandText = "Select max(PrjMajorRCJID) from prjMajorRCJ";
				rcjid=0;
				// Both counters restart for prjMajorRCJ, with the same DBNull fallback as the
				// first pass.
				try {rcjid = (int)prc.ExecuteScalar();}catch{}
				rcjRowNo=0;

				da = new OleDbDataAdapter ("Select * from prjMajorRCJ where bDZCL=true and PrjID=?",conn);
				da.SelectCommand.Parameters.AddWithValue("@PrjID", prjid);
				cb = new OleDbCommandBuilder (da);
				da.Fill(ds,"prjMajorRCJ");

				t = ds.Tables["prjMajorRCJ"];
				foreach (System.Data.DataRow dr in mrcjRows)
				{
					s = String.Format("{0}='{1}' and {2}='{3}' and {4}='{5}'",
						"Name", EscapeFilter(dr["MajorRCJName"]),
						"SpecName", EscapeFilter(dr["MajorRCJDescription"]),
						"Units", EscapeFilter(dr["MajorRCJUnits"]));

					System.Data.DataRow[] r = t.Select(s, "");
					
					//已经有这个记录了
					if ( r!=null && r.Length>0)
					{
						// A zero-priced provisional material already in prjMajorRCJ resets the
						// bill row and its parent to price 0 and not fixed.
						dr["Price"] = 0;
						dr["bFixedPrice"] = false;
						System.Data.DataRow prow = dr.GetParentRow("BillMajorRCJRelation");
						if (prow !=null)
						{
							prow["MMatPrice"] =0;
							prow["bFixedPrice"] = false;
						}
					}
						//插入行
					else 
					{
						rcjid ++;
						rcjRowNo ++;

						System.Data.DataRow tr = ds.Tables["prjMajorRCJ"].NewRow();
						tr["PrjID"] = prjid;
						tr["PrjMajorRCJID"] = rcjid;
						tr["RowNum"] = billcode+"."+rcjRowNo.ToString();
						tr["BillCode"] = "";
						tr["BillRowCode"] = "";
						tr["Code"] = dr["MajorRCJCode"];
						tr["Name"] = dr["MajorRCJName"];
						tr["SpecName"] =dr["MajorRCJDescription"];
						tr["Units"] = dr["MajorRCJUnits"];
						tr["Attrib"]  = dr["MajorRCJAttrib"];
						tr["FBType"] = dr["MajorRCJFBType"];
						tr["FBPerson"] =dr["MajorRCJFBPerson"];
						tr["SrcAttrib"] =String.Format("{0}.{1}",billid,dr["MajorRCJInfoID"]);
						tr["bDZCL"] = true;
						tr["BasicListID"] = dr["BasicListID"];
						ds.Tables["prjMajorRCJ"].Rows.Add(tr);
					}
				}

			}
			finally
			{
				locker.ReleaseWriterLock();
			}
			// da now refers to the prjMajorRCJ adapter, so this saves only that table; the price
			// table was saved earlier.
			da.Update(ds, "prjMajorRCJ");
			da.Dispose();
			conn.Dispose();
			ds.Dispose();
		}

		public void Execute()
		{
			//执行暂估材料
			ExecuteDZCL();
		}

	}
}
