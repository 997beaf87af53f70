using System;
using System.Collections;
using System.Data.OleDb;

using Bill.Common;
using Bill.Common.Data;

namespace bill.dataAccess.Tools
{
	public class BillNodeEx : BillNode, IDisposable
	{
		/// <summary>
		/// Line lists for the characteristic, work-content and major material columns; they are
		/// created in prepareStringList and stay null until then.
		/// </summary>
		ArrayList m_Characters, m_WorkInfos, m_MajorRcjs;

		public BillNodeEx(System.Data.DataRow dr,int charCount,int pageSize)
			:base(dr, charCount, pageSize)
		{}

		public override void Dispose ()
		{
			// Any exception while clearing, such as from a list that was never created, is
			// ignored, so base.Dispose still runs.
			try
			{
				m_WorkInfos.Clear();
				m_Characters.Clear();
				m_MajorRcjs.Clear();
			}
			catch ( Exception )
			{}

			base.Dispose();
		}

		/// <summary>
		/// Strips one known prefix, longest first, then splits the rest into its first nine
		/// characters and the remainder; e.g. 沪措010101001002 gives pre 沪措, C9 010101001 and CSerial
		/// 002, and a code shorter than nine characters leaves CSerial empty.
		/// </summary>
		public static void pharseCode(string Code, out string pre,
			out string C9, out string CSerial)
		{
			if (Code.StartsWith("沪水措"))
			{
				Code = Code.Remove(0,3);
				pre = "沪水措";
			}
			else if (Code.StartsWith("沪措"))
			{
				Code = Code.Remove(0,2);
				pre = "沪措";
			}
			else if(Code.StartsWith("沪"))
			{
				Code = Code.Remove(0,1);
				pre = "沪";
			}
			else pre = "";

			if(Code.Length<9)C9 = Code.Substring(0,Code.Length);
			else C9 = Code.Substring(0,9);

			CSerial = Code;
			if(CSerial.Length < 9)CSerial = CSerial.Remove(0,CSerial.Length);
			else CSerial = CSerial.Remove(0,9);
		}
		protected override void prepareStringList(int charCount)
		{
			m_sl = new ArrayList();
			m_Characters = new ArrayList();
			m_WorkInfos = new ArrayList();
			m_MajorRcjs = new ArrayList();

			string name = m_dr["BillName"].ToString();
			SplitString(m_sl, name, charCount);
			String units = m_dr["Units"].ToString();
			// The description is added to the name lines only when Units holds one of the strings
			// 1 to 4.
			if (units == "1" || units == "2" || units == "3" || units == "4")
			{
				string descrip = m_dr["BillDescription"].ToString();
				SplitString(m_sl, descrip, charCount);
			}
			if (m_sl.Count > m_pageSize)CompactInfo();

			String OriginalCode,pre,C9,CSerial;
			OriginalCode = m_dr["OriginCode"].ToString();
			pharseCode(OriginalCode, out pre,out C9,out CSerial);
			String sC9 = C9 + CSerial;

			string Character = "",name1,txt;
			foreach (System.Data.DataRow dr in m_dr.GetChildRows("BillCharacterRelation"))
			{
				txt =dr["CharacterValue"].ToString();
				// A characteristic with an empty value is still listed when the code without its
				// prefix has at least twelve characters, as in the example above.
				if ( "" != txt || sC9.Length>=12)
				{
					if (Character !="") Character +="; ";
					Character += dr["CharacterName"].ToString()+":"+txt;
				}
			}
			if ("" != Character.Trim()) SplitString(m_Characters, Character, charCount);

			string workinfo = "";
			foreach (System.Data.DataRow dr in m_dr.GetChildRows("BillWorkInfoRelation"))
			{
				if (workinfo !="") workinfo += "; ";
				workinfo += dr["WorkContent"].ToString();
				name1 = dr["WorkDescription"].ToString();
				if (name1 !="") workinfo += ":"+name1;
			}
			if ("" != workinfo.Trim()) SplitString(m_WorkInfos, workinfo, charCount);

			string majorrcj = "";
			bool bFx =false;
			// A stored bFx value takes precedence; bNeedFx is read only when bFx is DBNull.
			if ( m_dr["bFx"] != DBNull.Value)
				bFx = (bool)m_dr["bFx"];
			else 	bFx = ConvertType.Convert2bool(m_dr["bNeedFx"]);
			if (bFx) majorrcj = "要求分析:\r\n";

			string s1 = "";
			string s2="";
			string s3=m_dr["BillMRCJ"].ToString();
			if ("" != s3 )
			{
				// When BillMRCJ has text, the heading shows a fixed or a provisional price,
				// depending on bFixedPrice. A non-zero MMatPrice adds a price line such as
				// 12.5元/t, taking the units of the first major material. A zero price replaces the
				// heading with a request for a quote.
				s1 += ConvertType.Convert2bool(m_dr["bFixedPrice"])?"指定单价:\r\n":"暂定单价:\r\n";

				double matPrice = ConvertType.Convert2Double(m_dr["MMatPrice"]);
				if (matPrice != 0)
				{
					System.Data.DataRow[] mrcjRows = m_dr.GetChildRows("BillMajorRCJRelation");
					String unitStr ="";
					if (mrcjRows !=null  && mrcjRows.Length >0)
						unitStr = "元/"+mrcjRows[0]["MajorRCJUnits"].ToString();
					if (unitStr == "元/") unitStr ="";
					
					s2 = string.Format("\r\n{0:##0.##}{1}",matPrice,unitStr);
				}
				else  s1 = "要求报价:\r\n";
			}
			s3 = majorrcj + s1 + s3 + s2;
			// The major material column is split at half the width used for the other columns.
			if ("" != s3) SplitString(m_MajorRcjs, s3, charCount/2);
		}
			
		public override void TrimInfo( int rowCount)
		{
			// A positive count cuts every list to that many lines and trims the first child to one
			// line fewer; zero or less clears everything and rebuilds only the name lines.
			if ( rowCount >0 )
			{
				if ( m_sl.Count > rowCount)
					m_sl.RemoveRange(rowCount, m_sl.Count-rowCount);
				if ( m_Characters.Count > rowCount)
					m_Characters.RemoveRange(rowCount, m_Characters.Count-rowCount);
				if (m_WorkInfos.Count > rowCount)
					m_WorkInfos.RemoveRange(rowCount, m_WorkInfos.Count-rowCount);
				if ( m_MajorRcjs.Count > rowCount)
					m_MajorRcjs.RemoveRange(rowCount, m_MajorRcjs.Count-rowCount);
				if ( Count > 0 && this[0].RowCount>rowCount-1)
					this[0].TrimInfo(rowCount-1);
				return;
			}
			
			string name = m_dr["BillName"].ToString();
			
			m_sl.Clear();
			m_Characters.Clear();
			m_WorkInfos.Clear();
			m_MajorRcjs.Clear();

			SplitString(m_sl, name, charCount);
		}

		public override int RowCount
		{
			// A node's height on a page is its longest column, because all columns print side by
			// side.
			get 
			{
				int c;
				c=0;
				if (null != m_sl )
					c = m_sl.Count;
				if (null !=m_Characters && m_Characters.Count > c)
					c = m_Characters.Count;
				if (null != m_WorkInfos && m_WorkInfos.Count > c) 
					c = m_WorkInfos.Count;
				if (null != m_MajorRcjs && m_MajorRcjs.Count > c)
					c = m_MajorRcjs.Count;
				return c;
			}
		}
		
		/// <summary>
		/// The major material lines are not compacted.
		/// </summary>
		public override void CompactInfo()
		{
			CompactArrayList(m_sl);
			CompactArrayList(m_Characters);
			CompactArrayList(m_WorkInfos);
		}

		public override int PutDataToPage(System.Data.DataRow pageRow, int startRow, bool withParent)
		{
			System.Data.DataRow[] pageBillRows = pageRow.GetChildRows("PageBillRelation");
			
			// When withParent is set on a node below level 1, the parent chain writes its rows
			// first, and this node starts on the row after the last one they used.
			int r = startRow-1;
			if (withParent && Level >1)
				r = parentNode.PutDataToPage(pageRow, startRow, withParent);

			int r2 =++r;
			System.Data.DataRow pirow = pageBillRows[r2];
			// A node without a data row writes nothing itself; with bMiniBlock set, its children
			// go on consecutive rows and the index of the last one is returned.
			if (m_dr ==null)
			{
				if (bMiniBlock)
				{
					for (int idx =0; idx<Count; idx ++) 
					{
						r2 = this[idx].PutDataToPage(pageRow, r2,false);
						r2 ++;
					}
					r2 --;
				}
				bFilled = true;
				return r2;
			}
			
			BillData.DeepCopyBillData(m_dr,pirow);

			int originId =ConvertType.Convert2Int(m_dr["BillOriginId"]);
			// An origin id of 0 or -1 falls back to BillId.
			if (originId ==-1 || originId ==0)
				originId = (int)m_dr["BillId"];
			pirow["BillOriginId"] = originId;
			pirow["BillOriginName"] =m_dr["BillName"];
			pirow["BillOriginMRCJ"] =m_dr["BillMRCJ"];

			string tt = "";
			if ( m_sl.Count >0) tt = m_sl[0].ToString();
			// A node already placed on an earlier page is written again with only its first name
			// line and the 续 marker, since bFilled skips the detail lines below.
			if (bFilled && bMiniBlock )
				tt +="(续)";
			pirow["BillName"] =tt;

			if (!bFilled)
			{
				// Line i goes to row r2 + i; e.g. starting at row 4 with three lines fills rows 4
				// to 6, and r2 ends at 6.
				for (int i =0; i< RowCount; i ++)
				{
					pirow = pageBillRows[r2];
					if (i <m_sl.Count )
						pirow["BillName"] = m_sl[i];
					if (i <  m_Characters.Count)
						pirow["BillCharacter"] = m_Characters[i]; 
					if (i < m_WorkInfos.Count)
						pirow["BillWorkInfo"] = m_WorkInfos[i];
					if (i < m_MajorRcjs.Count)
						pirow["BillMRCJ"] = m_MajorRcjs[i];
					r2 ++;
				}
				r2 --;
			}
			if (bMiniBlock)
			{
				for (int i=0; i<Count;i++)
				{
					r2 ++;
					r2 = this[i].PutDataToPage(pageRow, r2, false);
				}
			}
			// Marks the node so a later call for a continuation page writes only the heading row.
			bFilled = true;
			return r2;
		}
	}

	public class BillNodeMethod : BillNode
	{
		ArrayList m_Memos;

		public BillNodeMethod(System.Data.DataRow dr,int charCount,int pageSize)
			:base(dr, charCount, pageSize)
		{}

		/// <summary>
		/// Fills only the name and description lists; a blank description leaves the memo list
		/// empty.
		/// </summary>
		protected override void prepareStringList(int charCount)
		{
			m_sl = new ArrayList();
			m_Memos = new ArrayList();

			string name = m_dr["BillName"].ToString();
			SplitString(m_sl, name, charCount);
			if ( m_sl.Count > m_pageSize ) CompactInfo ();

			string memo = m_dr["BillDescription"].ToString();
			if ( "" != memo.Trim())
				SplitString(m_Memos, memo, charCount);
		}

		public override int RowCount
		{
			get 
			{
				int c =0;
				if (m_sl !=null) c = m_sl.Count;
				if (m_Memos !=null && m_Memos.Count>c)
					c = m_Memos.Count;
				return c;
			}
		}

		public override void CompactInfo()
		{
			CompactArrayList(m_sl);
			CompactArrayList(m_Memos);
		}

		public override int PutDataToPage(System.Data.DataRow pageRow, int startRow, bool withParent)
		{
			System.Data.DataRow[] pageBillRows = pageRow.GetChildRows("PageBillRelation");
			
			int r = startRow-1;
			if (withParent && Level >1)
				r = parentNode.PutDataToPage(pageRow, startRow, withParent);

			int r2 =++r;
			System.Data.DataRow pirow = pageBillRows[r2];
			BillData.DeepCopyBillData(m_dr,pirow);
			String tt ="";
			if (m_sl.Count >0)tt = m_sl[0].ToString();
			// Unlike BillNodeEx, the continuation marker depends on Level 3, and the detail lines
			// are written on every call, whether or not the node was filled before.
			if ( bFilled && Level ==3)
				tt +="(续)";
			pirow["BillName"] =  tt;
			for (int i =0; i< RowCount; i ++)
			{
				pirow = pageBillRows[r2];
				if (i < m_sl.Count )
					pirow["BillName"] = m_sl[i];
				if (i <  m_Memos.Count)
					pirow["BillDescription"] = m_Memos[i]; 
				r2 ++;
			}
			r2 --;
			
			if (bMiniBlock)
			{
				for (int idx =0; idx<Count; idx ++)
				{
					r2 ++;
					r2 = this[idx].PutDataToPage(pageRow, r2, false);
				}
			}
			bFilled = true;
			return r2;
		}
	}


	// 修复对应的措施表;
	public class FixMethodCatalogCmd
	{
		private System.Data.OleDb.OleDbConnection sysConn;
		private DAhelper dh = null;

		public FixMethodCatalogCmd(System.Data.OleDb.OleDbConnection conn,int prjid)
		{
			sysConn = conn;
			dh = new DAhelper(conn,prjid);
		}

		private static string EscapeSql(string value)
		{
			return value == null ? "" : value.Replace("'", "''");
		}

		public void  FixAll(int prjid)
		{
			//非子项行的级别设为1
			// Rows with an empty RowNum or with a dot in it are left unchanged.
			string sql = "update prjmethod set levels=1 where (not (rownum like '%.%' or rownum ='')) and prjid="+prjid.ToString();
			OleDbCommand cm = new OleDbCommand(sql,sysConn);
			cm.ExecuteNonQuery();
			cm.Dispose();

			//增加可能的 单元
			System.Data.DataTable t = dh.GetDtxm();
			System.Data.DataSet ds = dh.GetPrjMethodByID(prjid,1,"");
			// Level-1 rows are loaded once here, so the unit check below does not see the overall
			// row just inserted; a missing overall row is added with unit id 0.
			if (ds.Tables[0].Rows.Count==0)	//无整体措施
			{
				InsertMethodRow(prjid,0,"整体措施");
			}
			foreach (System.Data.DataRow dr in t.Rows)
			{
				int dtxmid = (int)dr["DtxmID"];
				
				//检查是否已有该单元
				bool bfind = false;
				foreach(System.Data.DataRow foundr in ds.Tables[0].Rows)
				{
					// IDs are compared as strings, so a DBNull DtxmID matches no unit.
					if (foundr["DtxmID"].ToString()==dtxmid.ToString())
					{ bfind = true; break;}
				}
				if (!bfind)
				{
					InsertMethodRow(prjid,dtxmid,dr["DtxmName"].ToString());
				}
			}

			//增加可能的措施项
			System.Data.DataTable ut = dh.GetBillData();
			foreach (System.Data.DataRow dr in ut.Rows)
			{
				string BillCode = dr["BillDataCode"].ToString();
				string check = string.Format(
					"select count(*)  from prjMethod where prjid={0} and BillCode='{1}'"
					,prjid,EscapeSql(BillCode));
				// A bill data code gets a measure row only when the project has no prjMethod row
				// with that BillCode.
				int num = ConvertType.Convert2Int(dh.ExecuteScalar(check));
				if (num==0)
				{
					int dtxmid = (int)dr["DtxmID"];
					AddBillDataMethod(prjid, dtxmid,BillCode,dr["BillDataName"].ToString());
				}
			}
			
			ut.Dispose();
			ds.Dispose();
		}

		private void InsertMethodRow(int prjid, int dtxmid, string dtxmName)
		{
			OleDbCommand cm = new OleDbCommand("",sysConn);

			//取当前ｒownum
			System.Data.DataSet ds = dh.GetPrjMethodByID(prjid,1,"");

			int maxid = dh.GetMaxID(sysConn,"prjMethod","prjMethodID");
			// RowNum is one past the current number of level-1 rows, e.g. three existing rows give
			// 4; attrib stores the unit id.
			int row = ds.Tables[0].Rows.Count+1;
			string sql = "insert into prjMethod(prjid,dtxmid,prjMethodID,RowNum,BillCode,Name,levels,attrib) values("
				+"{0},{6},{1},'{2}','{3}','{4}',1,{5})";
			sql = string.Format(sql,prjid,maxid,row,"",EscapeSql(dtxmName),dtxmid,dtxmid);
			cm.CommandText = sql;
			cm.ExecuteNonQuery();
			cm.Dispose();
		}


		public void AddBillDataMethod(int prjid, int dtxmid,string BillDataCode,string  BillDataName)
		{
			//取当前ｒownum
			string rdt = dh.GetDtxmMethodRowNum(prjid,dtxmid);
			string rd;
			// Rows under a unit take the unit's RowNum plus a dot as a prefix; an empty unit
			// RowNum gives a plain number.
			if (rdt=="")rd ="";else rd = rdt+".";
			int levels=1;
			// Unit id 0 means the overall measure, kept at level 1; any other unit puts the row at
			// level 2.
			if (dtxmid!=0) levels=2;
			System.Data.DataSet ds = dh.GetPrjMethodByID(prjid,levels,rdt);

			int maxid = dh.GetMaxID(sysConn,"prjMethod","prjMethodID");
			int row = ds.Tables[0].Rows.Count+1;
			string sql = "insert into prjMethod(prjid,prjMethodID,RowNum,BillCode,Name,levels) values("
				+" {0},{1},'{2}','{3}','{4}',{5}) ";
			sql = string.Format(sql,prjid,maxid,EscapeSql(rd+row.ToString()),EscapeSql(BillDataCode),EscapeSql(BillDataName),levels);
			dh.ExecuteSQL (sql);
		}

	}
}
