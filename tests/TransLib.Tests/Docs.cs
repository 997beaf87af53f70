using System;
using System.Data;
using Bill.Common.Data;

namespace TransLib.Tests
{
	/// <summary>
	/// Small bill documents for the tests.
	/// </summary>
	static class Docs
	{
		/// <summary>
		/// A document with the standard heads and one page (PageId 1) holding the rows, each given as
		/// BillId, Units, Code, BillName and, optionally, BillAttrib.
		/// </summary>
		public static BillData Bill(params object[][] rows)
		{
			BillData bd = new BillData();
			bd.InitNewBill(30);
			bd.BillTable.Clear();
			bd.BillDataProperty.Rows[0]["BillFileName"] = "土建工程";
			foreach (object[] v in rows)
			{
				DataRow r = bd.BillTable.NewRow();
				r["PageId"] = 1;
				r["OrderCode"] = bd.BillTable.Rows.Count;
				string[] columns = { "BillId", "Units", "Code", "BillName", "BillAttrib" };
				for (int i = 0; i < v.Length; i++)
					r[columns[i]] = v[i] ?? DBNull.Value;
				r["BillOriginName"] = v[3];
				bd.BillTable.Rows.Add(r);
			}
			return bd;
		}

		/// <summary>
		/// The bill document stored, as plain XML, in the prjBillData row with the given BillDataID.
		/// </summary>
		public static BillData Stored(DataTable prjBill, int billDataId)
		{
			BillData bd = new BillData();
			bd.XmlData = (string)prjBill.Select("BillDataID=" + billDataId)[0]["BillDataDoc"];
			return bd;
		}

		public static DataRow Add(DataTable t, params object[] values)
		{
			DataRow r = t.NewRow();
			for (int i = 0; i < values.Length; i += 2)
				r[(string)values[i]] = values[i + 1];
			t.Rows.Add(r);
			return r;
		}

		/// <summary>
		/// The column's values over the rows of the page, in OrderCode order, joined with "|".
		/// </summary>
		public static string Column(BillData bd, string column, object pageId)
		{
			DataRow[] rows = bd.BillTable.Select("PageId=" + pageId, "OrderCode");
			return string.Join("|", Array.ConvertAll(rows, r => r[column].ToString()));
		}
	}
}
