/*
 * Holds one project's data as a DataSet of four PrjTable tables, prjInfo, Dtxm, prjBillData and
 * prjMethod, whose columns come from the "name:type" lists BillData.AddColumns reads. The tender
 * file date and the project id are kept as DataSet extended properties rather than as rows.
 */
using System.Data;

namespace Bill.Common.Data
{
	/// <summary>
	/// 一个工程的数据：工程信息、单体、清单表、措施项目及导出招标文件所需的其他表。
	/// </summary>
	public class PrjData : DataSet
	{
		private PrjTable _prjInfo, _Dtxm, _prjBillData, _prjMethod;

		public PrjData() : base("PrjData")
		{
			_prjInfo = AddTable("PrjInfo", "prjID:i,prjGUID,prjCode,prjName,prjBDH,prjZBFW,prjAddr,prjInvestor,prjCorporate,"
				+ "prjWriteUnit,prjWriter,prjWriteDate,prjMemo,prjArea:d,prjMethodMode:i");
			_Dtxm = AddTable("Dtxm", "prjID:i,DtxmID:i,DtxmName,DtxmCount:i");
			_prjBillData = AddTable("PrjBill", "prjID:i,BillDataID:i,Dtxmid:i,BillDataCode,BillDataName,BillDataDoc");
			// No column list is given, so this table's columns are whatever fills it adds.
			_prjMethod = AddTable("PrjMethod", null);
		}

		private PrjTable AddTable(string name, string columns)
		{
			PrjTable t = new PrjTable(name);
			Tables.Add(t);
			if (columns != null)
				BillData.AddColumns(t, columns);
			return t;
		}

		public PrjTable prjInfo { get { return _prjInfo; } }
		public PrjTable Dtxm { get { return _Dtxm; } }
		public PrjTable prjBillData { get { return _prjBillData; } }
		public PrjTable prjMethod { get { return _prjMethod; } }

		/// <summary>
		/// 招标文件日期，随数据（在其架构中）写入招标文件。
		/// </summary>
		public string ZbFileDate
		{
			// Gives null until the date has been set.
			get { return (string)ExtendedProperties["ZbFileDate"]; }
			set { ExtendedProperties["ZbFileDate"] = value; }
		}

		/// <summary>
		/// Records which project the data holds, so the tender file says so.
		/// </summary>
		public void PreparePrjData(int prjid)
		{
			ExtendedProperties["PrjID"] = prjid.ToString();
		}
	}

	public class PrjTable : DataTable
	{
		public PrjTable(string name) : base(name)
		{
		}

		/// <summary>
		/// Counts deleted rows too, since Rows.Count includes rows marked Deleted until changes are
		/// accepted.
		/// </summary>
		public int Count
		{
			get { return Rows.Count; }
		}
	}
}
