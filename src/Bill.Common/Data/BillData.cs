using System;
using System.Data;
using System.IO;
using Bill.Utils;
using bill.dataAccess.Tools;

namespace Bill.Common.Data
{
	/// <summary>
	/// 一个清单文件：清单行、页、标题、文件属性，以及清单行的特征、工作内容、人材机与主要材料。
	/// </summary>
	public class BillData : DataSet
	{
		private DataTable _BillTable, _PageTable, _HeadTable, _BillDataProperty;
		private DataTable _CharacterTable, _WorkInfoTable, _BillRCJ, _BillRCJZB, _MajorRCJTable;
		private bool _bUpdateBillTable = true;
		private bool _bUpdateHeadSum = true;

		public BillData() : base("BillData")
		{
			_BillTable = AddColumns(Tables.Add("Bill"), "BillId:i,PageId:i,OrderCode:i,BillOriginId:i,Idx:i,BillIdx:i,Code,BillName,"
				+ "BillOriginName,FullBillName,BudgetNodeID,ParentID,IdxCode,Type:i,Units,Amount:d,ZbrAmount:d,Price:d,"
				+ "GLF:d,LR:d,SJ:d,UFPrice:d,MarkUp:d,Total:d,Rules,bFx:b,bNeedFx:b,PrintFx:b,SGMethod,OriginCode,BillAttrib,"
				+ "BillDescription,BillCharacter,BillWorkInfo,BillMRCJ,BillOriginMRCJ,MMatPrice:d,MMatAmount:d,bFixedPrice:b");
			_PageTable = AddColumns(Tables.Add("Page"), "PageId:i,PageCode,PageSum:d,PageHeader,PageFooter,PageBillName,PageBillCode,"
				+ "PagePartName,bBidAdd:b");
			_HeadTable = AddColumns(Tables.Add("Head"), "HeadID:i,HeadName,FontName,FontSize:i,Bold:b,Italic:b,Underline:b,FontColor,"
				+ "BackColor,Align:i");
			_BillDataProperty = AddColumns(Tables.Add("BillDataProperty"), "BillFileName,BillCode,PageSize:i,IsDistributed:b,"
				+ "BillFileVersion:i,BillMemo");
			_CharacterTable = AddColumns(Tables.Add("Character"), "BillId:i,CharacterId:i,CharacterName,CharacterValue");
			_WorkInfoTable = AddColumns(Tables.Add("WorkInfo"), "BillId:i,WorkInfoID:i,WorkContent,WorkDescription");
			_BillRCJ = AddColumns(Tables.Add("BillRCJ"), "BillId:i,BillRCJID:i,BillRCJCode,BillRCJName,BillRCJSpecName,BillRCJUnits,"
				+ "BillRCJAmount:d,BillRCJPrice:d,BillRCJFBType,BillRCJFBPerson,BillRCJZbrPrice:d,BillRCJZbrAmount:d,"
				+ "BillRCJTotal:d,BasicListID:i,BillRCJAttrib,BillRCJbMajor:b,bZC:b,bZbrAdd:b,bFixedPrice:b");
			_BillRCJZB = AddColumns(Tables.Add("BillRCJZB"), "BillId:i,BillRCJCode,BillRCJName,BillRCJSpecName,BillRCJUnits,"
				+ "BillRCJAmount:d,BillRCJPrice:d,BillRCJTotal:d,BasicListID:i,BasicListFXID:i,BillRCJAttrib");
			_MajorRCJTable = AddColumns(Tables.Add("MajorRCJ"), "BillId:i,MajorRCJInfoID:i,MajorRCJCode,MajorRCJName,"
				+ "MajorRCJDescription,MajorRCJUnits,MajorRCJFBType,MajorRCJFBPerson,Price:d,Amount:d,bFixedPrice:b,bDZCL:b,"
				+ "MajorRCJAttrib,BasicListID:i");

			// No constraints: child rows may come before their bill row, and paging puts copies
			// of one bill row on several pages.
			Relations.Add("PageBillRelation", _PageTable.Columns["PageId"], _BillTable.Columns["PageId"], false);
			Relations.Add("BillCharacterRelation", _BillTable.Columns["BillId"], _CharacterTable.Columns["BillId"], false);
			Relations.Add("BillWorkInfoRelation", _BillTable.Columns["BillId"], _WorkInfoTable.Columns["BillId"], false);
			Relations.Add("BillMajorRCJRelation", _BillTable.Columns["BillId"], _MajorRCJTable.Columns["BillId"], false);

			_BillTable.ColumnChanged += new DataColumnChangeEventHandler(OnBillColumnChanged);
		}

		/// <summary>
		/// Adds to the table the columns listed as "name:type", type i (int), d (double), b (bool)
		/// or none (string).
		/// </summary>
		internal static DataTable AddColumns(DataTable t, string columns)
		{
			foreach (string c in columns.Split(','))
			{
				string[] p = c.Split(':');
				Type type = typeof(string);
				if (p.Length > 1)
					type = p[1] == "i" ? typeof(int) : (p[1] == "d" ? typeof(double) : typeof(bool));
				t.Columns.Add(p[0], type);
			}
			return t;
		}

		public DataTable BillTable { get { return _BillTable; } }
		public DataTable PageTable { get { return _PageTable; } }
		public DataTable HeadTable { get { return _HeadTable; } }
		public DataTable BillDataProperty { get { return _BillDataProperty; } }
		public DataTable CharacterTable { get { return _CharacterTable; } }
		public DataTable WorkInfoTable { get { return _WorkInfoTable; } }
		public DataTable BillRCJ { get { return _BillRCJ; } }
		public DataTable BillRCJZB { get { return _BillRCJZB; } }
		public DataTable MajorRCJTable { get { return _MajorRCJTable; } }

		public bool bUpdateBillTable
		{
			get { return _bUpdateBillTable; }
			set { _bUpdateBillTable = value; }
		}
		public bool bUpdateHeadSum
		{
			get { return _bUpdateHeadSum; }
			set { _bUpdateHeadSum = value; }
		}

		private DataRow PropertyRow
		{
			get { return _BillDataProperty.Rows.Count > 0 ? _BillDataProperty.Rows[0] : null; }
		}

		public bool IsDistributed
		{
			get { return PropertyRow != null && ConvertType.Convert2bool(PropertyRow["IsDistributed"]); }
			set
			{
				if (PropertyRow != null)
					PropertyRow["IsDistributed"] = value;
			}
		}

		public string BillFileName
		{
			get { return PropertyRow == null ? "" : PropertyRow["BillFileName"].ToString(); }
		}

		/// <summary>
		/// The document as XML without its schema; setting it clears the data and reads such XML.
		/// </summary>
		public string XmlData
		{
			get
			{
				StringWriter sw = new StringWriter();
				WriteXml(sw, XmlWriteMode.IgnoreSchema);
				return sw.ToString();
			}
			set
			{
				Clear();
				if (value != null && value.Trim() != "")
					ReadXml(new StringReader(value), XmlReadMode.IgnoreSchema);
			}
		}

		/// <summary>
		/// Loads a document stored compressed by Libs.do_ZipStr, or stored as plain XML.
		/// </summary>
		public void LoadFromZipString(string s)
		{
			string x = Libs.do_UnZipStr(s);
			XmlData = x == "" ? s : x;
		}

		// 规则：清单行的数量或单价变化时，合价 = 数量 × 单价。
		private void OnBillColumnChanged(object sender, DataColumnChangeEventArgs e)
		{
			if (e.Column.ColumnName == "Amount" || e.Column.ColumnName == "Price")
				e.Row["Total"] = ConvertType.Convert2Double(e.Row["Amount"]) * ConvertType.Convert2Double(e.Row["Price"]);
		}

		public void DisconnectRules()
		{
			_BillTable.ColumnChanged -= new DataColumnChangeEventHandler(OnBillColumnChanged);
		}

		/// <summary>
		/// A new empty bill: the property row, the four standard heads and the first page.
		/// </summary>
		public void InitNewBill(int pageSize)
		{
			DataRow p = _BillDataProperty.NewRow();
			p["PageSize"] = pageSize;
			p["IsDistributed"] = false;
			p["BillFileVersion"] = 2;
			_BillDataProperty.Rows.Add(p);

			string[] names = { "清单", "分部", "标题3", "标题4" };
			for (int i = 0; i < names.Length; i++)
			{
				_HeadTable.Rows.Add(new object[] { i + 1, names[i], "宋体", 10 - i, true, false, false,
					System.Drawing.Color.Black, System.Drawing.Color.White, 1 });
			}
			NewPage();
		}

		/// <summary>
		/// Appends a page with the next PageId and PageSize blank bill rows. The page and its rows
		/// are left unchanged (accepted), so they can be deleted while the table is walked.
		/// </summary>
		public void NewPage()
		{
			int pageId = _PageTable.Rows.Count == 0 ? 1 : ConvertType.Convert2Int(_PageTable.Compute("max(PageId)", "")) + 1;
			DataRow page = _PageTable.NewRow();
			page["PageId"] = pageId;
			_PageTable.Rows.Add(page);
			page.AcceptChanges();
			int size = PropertyRow == null ? 0 : ConvertType.Convert2Int(PropertyRow["PageSize"]);
			for (int i = 0; i < size; i++)
			{
				DataRow r = _BillTable.NewRow();
				r["PageId"] = pageId;
				r["OrderCode"] = i;
				_BillTable.Rows.Add(r);
				r.AcceptChanges();
			}
		}

		/// <summary>
		/// The position in HeadTable of the head whose HeadID is units; -1 for any other row.
		/// </summary>
		public int GetHeadIdx(string units)
		{
			for (int i = 0; i < _HeadTable.Rows.Count; i++)
			{
				if (_HeadTable.Rows[i]["HeadID"].ToString() == units)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Copies a bill row into a page row, keeping the page row's PageId and OrderCode. The first
		/// time a BillId reaches dst's BillData, that bill's characters, work info, main materials
		/// and RCJ rows are copied with it.
		/// </summary>
		public static void DeepCopyBillData(DataRow src, DataRow dst)
		{
			BillData sbd = src.Table.DataSet as BillData;
			BillData dbd = dst.Table.DataSet as BillData;
			object billId = src["BillId"];
			bool first = sbd != null && dbd != null && sbd != dbd && billId != DBNull.Value
				&& dbd.BillTable.Select("BillId=" + billId).Length == 0;
			foreach (DataColumn c in src.Table.Columns)
			{
				if (c.ColumnName != "PageId" && c.ColumnName != "OrderCode" && dst.Table.Columns.Contains(c.ColumnName))
					dst[c.ColumnName] = src[c];
			}
			if (!first)
				return;
			CopyChildRows(sbd.CharacterTable, dbd.CharacterTable, billId);
			CopyChildRows(sbd.WorkInfoTable, dbd.WorkInfoTable, billId);
			CopyChildRows(sbd.MajorRCJTable, dbd.MajorRCJTable, billId);
			CopyChildRows(sbd.BillRCJ, dbd.BillRCJ, billId);
		}

		private static void CopyChildRows(DataTable src, DataTable dst, object billId)
		{
			foreach (DataRow r in src.Select("BillId=" + billId))
				dst.Rows.Add(r.ItemArray);
		}

		/// <summary>
		/// 删除模板行（BillAttrib 为“模”）。
		/// </summary>
		public void ClearMB()
		{
			foreach (DataRow r in _BillTable.Select("BillAttrib='模'"))
				_BillTable.Rows.Remove(r);
		}

		/// <summary>
		/// Converts an old document: each bill row's bNeedFx takes its bFx (false where empty), and
		/// BillFileVersion becomes 2.
		/// </summary>
		public static void ConvertbNeedFx(BillData bd)
		{
			foreach (DataRow r in bd.BillTable.Rows)
			{
				if (r.RowState != DataRowState.Deleted)
					r["bNeedFx"] = ConvertType.Convert2bool(r["bFx"]);
			}
			DataRow p = bd.PropertyRow;
			if (p == null)
			{
				p = bd.BillDataProperty.NewRow();
				bd.BillDataProperty.Rows.Add(p);
			}
			p["BillFileVersion"] = 2;
		}

		/// <summary>
		/// Raises count to one past the highest n among method rows whose RowNum is prefix + ".n".
		/// </summary>
		public static void RefreshMBRowNum(DataTable methods, string prefix, ref int count)
		{
			string head = prefix + ".";
			foreach (DataRow r in methods.Rows)
			{
				if (r.RowState == DataRowState.Deleted)
					continue;
				string rownum = r["RowNum"].ToString();
				int n;
				if (rownum.StartsWith(head) && int.TryParse(rownum.Substring(head.Length), out n) && n >= count)
					count = n + 1;
			}
		}

		/// <summary>
		/// The RowNum of a formwork item under the formwork node rowNum. Its category comes from the
		/// concrete item's code (chapter 0104 of the 2008 national bill code): 010401 foundations
		/// give .1, 010402 columns, 010403 beams and 010405 slabs give .2, 010404 walls give .3,
		/// anything else .4; the category's counter then goes up.
		/// </summary>
		public static string GetRowNum(string code, string rowNum, ref int c1, ref int c2, ref int c3, ref int c4)
		{
			string pre, c9, serial;
			BillNodeEx.pharseCode(code, out pre, out c9, out serial);
			if (c9.StartsWith("010401"))
				return rowNum + ".1." + (c1++);
			if (c9.StartsWith("010402") || c9.StartsWith("010403") || c9.StartsWith("010405"))
				return rowNum + ".2." + (c2++);
			if (c9.StartsWith("010404"))
				return rowNum + ".3." + (c3++);
			return rowNum + ".4." + (c4++);
		}

		/// <summary>
		/// Numbers BillIdx 1, 2, 3… over the page's item rows (Units set and not a head) in
		/// OrderCode order.
		/// </summary>
		public void UpdateBillIdx(DataRow pageRow)
		{
			int idx = 1;
			foreach (DataRow r in _BillTable.Select("PageId=" + pageRow["PageId"], "OrderCode"))
			{
				string units = r["Units"].ToString();
				if (units != "" && GetHeadIdx(units) == -1)
					r["BillIdx"] = idx++;
			}
		}
	}
}
