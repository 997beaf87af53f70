/*
 * Copies one project out of a Jet database file into a PrjData set, rebuilding each price item's
 * bill document as XML along the way. The constructor reads the full project list into the "prjs"
 * table and then closes the connection. Each Load call opens the file again, fills the per-project
 * tables filtered by the chosen project ID, links them with relations, and merges the project,
 * Dtxm and prjBillData rows into the target. Close runs at the end of every Load and resets the
 * chosen ID, the target and the loaded tables, so only "prjs" carries over from one Load to the
 * next.
 */
using System;
using System.Data; 

using System.Data.OleDb;

using Bill.Common.Data;

namespace bill.dataAccess.Tools
{
	public class FZToolData  : DataSet
	{
		/// <summary>
		/// The project list is loaded here, so GetPrjIDs and the default project choice work before
		/// any Load call.
		/// </summary>
		public FZToolData(string dbPath)
		{
			_DBPath = dbPath;
			LoadPrjsTable();
		}

		~FZToolData()
		{
			Close();
			this.Dispose(false);
		}

		#region 成员属性
		private string DBPath
		{
			get
			{
				return _DBPath;
			}
		}
		private string _DBPath = "";
		private OleDbConnection Conn
		{
			get
			{
				return _Conn;
			}
		}

		private PrjData DstPd
		{
			get
			{
				return _DstPd;
			}
		}
		private PrjData _DstPd;

		/// <summary>
		/// 工程ID
		/// </summary>
		private int PrjID
		{
			get
			{
				// With one project in the file, that project wins even over an explicit choice.
				// With several, an unset choice (NONEPRJID) falls back to the first. E.g. IDs
				// {5,7}: unset gives 5 and a choice of 7 gives 7; IDs {5} with a choice of 7 gives
				// 5. With no projects the stored value is returned.
				int[] prjids = GetPrjIDs();
				if(prjids.GetLength(0)==1 ||(prjids.GetLength(0)>1 && _PrjID==NONEPRJID))return prjids[0];
				else return _PrjID;
			}
			set
			{
				_PrjID = value;
			}
		}

		/// <summary>
		/// Holds every project in the file and survives Close, unlike the tables below, because
		/// "prjs" is not in _TablesName.
		/// </summary>
		public System.Data.DataTable TbPrjs
		{
			get
			{
				return this.Tables["prjs"];
			}
		}

		/// <summary>
		/// Holds only the chosen project's row, filled from the file's "prjs" table under the name
		/// "prj" during Load; the lookup returns null between loads.
		/// </summary>
		public System.Data.DataTable TbPrj
		{
			get
			{
				return this.Tables[TB_PRJ];
			}
		}

		public System.Data.DataTable TbDtxm
		{
			get
			{
				return this.Tables[TB_DTXM];
			}
		}

		public System.Data.DataTable TbPrjBill
		{
			get
			{
				return this.Tables[TB_PRJBILL];
			}
		}

		public System.Data.DataTable TbBill
		{
			get
			{
				return this.Tables[TB_BILL];
			}
		}

		public System.Data.DataTable TbBillRCJ
		{
			get
			{
				return this.Tables[TB_BillRCJ];
			}
		}

		public System.Data.DataTable TbMajorRCJ
		{
			get
			{
				return this.Tables[TB_MAJORRCJ];
			}
		}

		public System.Data.DataTable TbWorkInfo
		{
			get
			{
				return this.Tables[TB_WORKINFO];
			}
		}

		public System.Data.DataTable TbCharacter
		{
			get
			{
				return this.Tables[TB_CHARACTER];
			}
		}

		/// <summary>
		/// 原文件使用的表名
		/// </summary>
		private string[] _ScrTablesName = {TB_PRJS_SCR,TB_DTXM,TB_PRJBILL,TB_BILL,TB_BillRCJ,TB_MAJORRCJ,TB_WORKINFO,TB_CHARACTER};
		/// <summary>
		/// 目标文件使用的表名
		/// </summary>
		private string[] _TablesName = {TB_PRJ,TB_DTXM,TB_PRJBILL,TB_BILL,TB_BillRCJ,TB_MAJORRCJ,TB_WORKINFO,TB_CHARACTER};

		#endregion
		#region 成员方法

		
		
		/// <summary>
		/// 加载工程表
		/// </summary>
		private void LoadPrjsTable()
		{
			try
			{
				// The connection is opened only for this read; Close in the finally releases it
				// and resets the per-project state, which is still empty here.
				Open();
				string sqlSel = string.Format("select * from {0} ", "prjs");
				OleDbDataAdapter da = new OleDbDataAdapter(sqlSel,Conn);
				da.Fill(this,"prjs");
			}
			catch(Exception t)
			{
				Console.Write(t.Message);
				// An empty placeholder keeps TbPrjs non-null, so GetPrjIDs returns an empty array
				// instead of failing.
				if(!this.Tables.Contains("prjs"))this.Tables.Add("prjs");
			}
			finally
			{
				Close();
			}
			
		}

		/// <summary>
		/// 删除所有加载的表
		/// </summary>
		private void UnLoadTables()
		{
			// Walks backwards because tables are removed from the collection being walked; only
			// names in _TablesName match, so "prjs" stays loaded.
			for(int j = this.Tables.Count - 1 ; j >= 0 ; j--)
			{
				System.Data.DataTable tb = this.Tables[j];
				for(int i = 0 ; i < this._TablesName.GetLength(0) ; i++)
				{
					if(tb.TableName == this._TablesName[i])
					{
						// The relations are gone, but their constraints stay and would keep the
						// table from being removed.
						tb.Constraints.Clear();
						tb.Clear();
						this.Tables.Remove(tb.TableName);
						break;
					}
				}
			}
		}

		/// <summary>
		/// 加载所有相关表
		/// </summary>
		/// <returns></returns>
		private bool LoadTables()
		{
			int LoadedTableCount = 0;
			for(int i = 0 ; i < this._ScrTablesName.GetLength(0) ; i ++)
			{
				// The two name arrays are parallel: entry i is read from the file as
				// _ScrTablesName[i] and stored as _TablesName[i], so they must keep the same
				// length and order. Only the first entry differs, loading this project's "prjs"
				// rows as "prj". Every listed table must have a prjid column.
				string sqlSel = string.Format("select * from {0} where prjid={1}" , this._ScrTablesName[i] , this.PrjID);
				try
				{
					OleDbDataAdapter da = new OleDbDataAdapter(sqlSel,Conn);
					// A table that fails to load is logged, and the result is then false.
					da.Fill(this,this._TablesName[i]);
					LoadedTableCount ++;
				}
				catch(Exception t)
				{
					Console.Write(t.Message);
				}
			}
			// Tables that loaded before a failure stay in the set until the finally block in Load
			// removes them through Close.
			if(LoadedTableCount == this._ScrTablesName.GetLength(0)) return true;
			else return false;			
		}
		
		/// <summary>
		/// 建立与各表之间的关系(上下表之间的层次关系)
		/// </summary>
		private void BuildRelations()
		{
			//先清除前面保留的连接关系。
			this.Relations.Clear();

			//工程单价与单价工序的关系
			System.Data.DataColumn col1 = this.TbPrjBill.Columns[FIELD_PRJBILLID];
			// Adding a relation builds a unique constraint on the parent column. BillDataID must
			// therefore be unique in prjBillData, and BillId, the parent of the Bill_* relations
			// below, must be unique in BillData.
			System.Data.DataColumn col2 = this.TbBill.Columns[FIELD_PRJBILLID];
			// Each Add also puts a foreign key on the child column, so a child row whose
			// BillDataID has no parent in prjBillData makes the Add throw and the Load fail.
			this.Relations.Add(RL_PRJBILL_BILL,col1,col2);
			// From here on, col2 is BillData.BillId, the parent of every Bill_* relation. Those
			// relations key on BillId alone, not on the BillDataID and BillId pair that the To*
			// lookups filter by.
			col2 = this.TbBill.Columns[FIELD_BILLID];

			//工程单价与单价人材机的关系
			System.Data.DataColumn col3 = this.TbBillRCJ.Columns[FIELD_PRJBILLID];
			System.Data.DataColumn col4 = this.TbBillRCJ.Columns[FIELD_BILLID];
			this.Relations.Add(RL_PRJBILL_BILLRCJ,col1,col3);
			this.Relations.Add(RL_BILL_BILLRCJ,col2,col4);

			//工程单价与主要材料甲供材料表的关系
			System.Data.DataColumn col5 = this.TbMajorRCJ.Columns[FIELD_PRJBILLID];
			System.Data.DataColumn col6 = this.TbMajorRCJ.Columns[FIELD_BILLID];
			this.Relations.Add(RL_PRJBILL_MAJORRCJ,col1,col5);
			this.Relations.Add(RL_BILL_MAJORRCJ,col2,col6);

			//工程单价与工作内容的关系
			System.Data.DataColumn col7 = this.TbWorkInfo.Columns[FIELD_PRJBILLID];
			System.Data.DataColumn col8 = this.TbWorkInfo.Columns[FIELD_BILLID];
			this.Relations.Add(RL_PRJBILL_WORKINFO,col1,col7);
			this.Relations.Add(RL_BILL_WORKINFO,col2,col8);

			//工程单价与特征的关系
			System.Data.DataColumn col9 = this.TbCharacter.Columns[FIELD_PRJBILLID];
			System.Data.DataColumn col10 = this.TbCharacter.Columns[FIELD_BILLID];
			this.Relations.Add(RL_PRJBILL_CHARACTER,col1,col9);
			this.Relations.Add(RL_BILL_CHARACTER,col2,col10);
		}

		/// <summary>
		/// 获取工程ID数组
		/// </summary>
		/// <returns></returns>
		public int[] GetPrjIDs()
		{
			// The order follows the rows of "prjs" as read, and that order decides the default
			// project in PrjID. A null prjid makes Convert.ToInt32 throw.
			int[] prjIDs = new int[this.TbPrjs.Rows.Count];
			for(int i = 0 ; i < prjIDs.GetLength(0) ; i++)
			{
				prjIDs[i] = Convert.ToInt32( TbPrjs.Rows[i][FIELD_PRJID] );
			}
			return prjIDs;
		}
		#endregion

		private void Open()
		{
			// Uses the Jet 4.0 OLE DB provider with the path placed into the connection string as
			// given; each call creates a new connection in _Conn.
			string Current_Con = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DBPath + ";";

			//创建并打开数据库连接
			this._Conn   =   new   OleDbConnection(Current_Con);
			this._Conn.Open();
		}

		private void Close()
		{
			try
			{
				if(this._Conn!=null)
				{
					if(this._Conn.State == System.Data.ConnectionState.Open)
						this._Conn.Close();
					this._Conn = null;
				}
			
				// Resetting _PrjID means that a later Load without an ID chooses through the PrjID
				// fallback again instead of reusing the last choice.
				this._PrjID = NONEPRJID;
				this._DstPd = null;
				// Relations must be cleared before UnLoadTables, because removing a table that
				// still takes part in a relation throws. Any exception in this block is swallowed,
				// so Close does not throw from the finally blocks that call it.
				this.Relations.Clear();

				UnLoadTables();
			}
			catch
			{

			}
		}

		public void Load(PrjData dstPd)
		{
			// Leaves the choice to PrjID: the only project, or the first one when the file holds
			// several.
			Load(dstPd,NONEPRJID);
		}

		public void Load(PrjData dstPd,int prjID)
		{
			try
			{
				this._DstPd = dstPd;
				// NONEPRJID is not stored, so the fallback in PrjID applies. Any other value is
				// stored, yet a file with one project still uses that project.
				if(prjID != NONEPRJID)this.PrjID = prjID;
				// The steps depend on their order: relations need every table loaded, and the To*
				// methods read those tables and write into DstPd. On failure the exception is
				// rethrown after Close runs, and rows already merged into DstPd stay there.
				this.Open();
				//表打开
				if(!this.LoadTables())throw new DataException("加载工程数据表失败");
				//加载关系
				this.BuildRelations();
						
				//转换工程
				this.ToPrjs();
				//转换单项工程
				this.ToDtxm();
				//转换分部，数据都放在prjBillData表里面
				this.ToPrjBillData();
			}
			catch(System.Exception t)
			{
				throw t;
			}
			finally
			{
				Close();
			}

		}
		private void ToPrjs()
		{
			// Only the first "prj" row is used; because of the prjid filter this is the chosen
			// project, and an empty table makes Rows[0] throw. A target row with the same prjid is
			// updated in place; otherwise a new row is filled and then added, so loading the same
			// project again does not duplicate it.
			System.Data.DataRow dr = this.TbPrj.Rows[0];
			System.Data.DataRow tdr = null;
			string filter = "prjid=" + dr[FIELD_PRJID];
			System.Data.DataRow[] ddrs = this.DstPd.prjInfo.Select(filter);
			if(ddrs.GetLength(0) == 0)tdr = this.DstPd.prjInfo.NewRow();
			else tdr = ddrs[0];
			tdr["prjID"] = dr["prjID"];
			tdr["prjGUID"] = dr["prjGUID"];
			tdr["prjCode"] = dr["prjCode"];
			tdr["prjName"] = dr["prjName"];
			tdr["prjBDH"] = dr["prjBDH"];
			tdr["prjZBFW"] = dr["prjZBFW"];
			tdr["prjAddr"] = dr["prjAddr"];
			tdr["prjInvestor"] = dr["prjInvestor"];
			tdr["prjCorporate"] = dr["prjCorporate"];
			tdr["prjWriteUnit"] = dr["prjWriteUnit"];
			tdr["prjWriter"] = dr["prjWriter"];
			tdr["prjWriteDate"] = dr["prjWriteDate"];
			tdr["prjMemo"] = dr["prjMemo"];
			tdr["prjArea"] = dr["prjArea"];
			tdr["prjMethodMode"] = dr["prjMethodMode"];
			if(ddrs.GetLength(0) == 0)
				DstPd.prjInfo.Rows.Add(tdr);
		}
		private void ToDtxm()
		{
			foreach(System.Data.DataRow dr in this.TbDtxm.Rows)
			{
				System.Data.DataRow tdr = null;
				// The same update-or-insert pattern, matched on DtxmID alone.
				string filter = "DtxmID=" + dr["DtxmID"];
				System.Data.DataRow[] ddrs = this.DstPd.Dtxm.Select(filter);
				if(ddrs.GetLength(0) == 0)tdr = this.DstPd.Dtxm.NewRow();
				else tdr = ddrs[0];
				tdr["prjID"] = dr["prjID"];
				tdr["DtxmID"] = dr["DtxmID"];
				tdr["DtxmName"] = dr["DtxmName"];
				tdr["DtxmCount"] = dr["DtxmCount"];
				if(ddrs.GetLength(0) == 0)
					DstPd.Dtxm.Rows.Add(tdr);
			}
		}
		private void ToPrjBillData()
		{
			foreach(System.Data.DataRow dr in this.TbPrjBill.Rows)
			{
				System.Data.DataRow tdr = null;
				string filter = "BillDataID =" + dr[FIELD_PRJBILLID];
				System.Data.DataRow[] ddrs = this.DstPd.prjBillData.Select(filter);
				if(ddrs.GetLength(0) == 0)tdr = this.DstPd.prjBillData.NewRow();
				else tdr = ddrs[0];	
				tdr["prjID"] = dr["prjID"];
				tdr[FIELD_PRJBILLID] = dr[FIELD_PRJBILLID];
				tdr["Dtxmid"] = dr["Dtxmid"];
				tdr["BillDataCode"] = dr["BillDataCode"];
				tdr["BillDataName"] = dr["BillDataName"];
				// BillDataDoc is not copied from the file. It is rebuilt as XML from this item's
				// rows, e.g. BillDataID 12 gathers every BillData row with BillDataID 12 together
				// with their RCJ, major material, work-content and character rows.
				tdr["BillDataDoc"] = GetBillDataDoc( Convert.ToInt32 (dr[FIELD_PRJBILLID] ));

				if(ddrs.GetLength(0) == 0)
					DstPd.prjBillData.Rows.Add(tdr);
			}
		}
		private string GetBillDataDoc(int BillDataID)
		{
			// A new BillData is created on each call, so rows from other items never mix into this
			// document.
			BillData bd = new BillData();
			this.ToBillData(BillDataID,bd);
			return bd.XmlData;
		}
		private string ZipBillDataDoc(string doc)
		{
			// When Libs.do_ZipStr returns an empty string, the input text is returned unchanged.
			string ztr = Bill.Utils.Libs.do_ZipStr(doc);
			if(ztr == "")ztr = doc;
			return ztr;
		}

		private void ToBillData(int BillDataID , BillData bd)
		{
			string filter = "BillDataID =" + BillDataID;
			System.Data.DataRow[] drs = this.TbBill.Select(filter);
			// The page row is added once per document, before any bill row, even when the item has
			// no BillData rows; each bill row gets its PageId.
			int pageid = this.ToPageId(bd);
			foreach(System.Data.DataRow dr in drs)
			{
				System.Data.DataRow tdr = bd.BillTable.NewRow();
				tdr[FIELD_BILLID] = dr[FIELD_BILLID];
				tdr["Code"] = dr["Code"];
				tdr["BillName"] = dr["BillName"];
				tdr["Units"] = dr["Units"];
				tdr["Amount"] = dr["Amount"];
				tdr["Price"] = dr["Price"];  
				tdr["MMatPrice"] = dr["MMatPrice"];    
				tdr["BillMRCJ"] = dr["BillMRCJ"];   
				tdr["Rules"] = dr["Rules"];   
				tdr["bFx"] = dr["bFx"];   
				tdr["BillAttrib"] = dr["BillAttrib"];   
				tdr["bFixedPrice"] = dr["bFixedPrice"];
				tdr["PageId"]=pageid;
				// This bill's child rows go into bd before the bill row itself is added.
				int billid = Convert.ToInt32(tdr[FIELD_BILLID]);
				//以下装入人材机
				this.ToBillRCJ(BillDataID ,billid, bd);
				//以下是主要材料
				this.ToMajorRCJ(BillDataID , billid, bd);
				//以下是工作内容
				this.ToWorkInfo(BillDataID , billid, bd);
				//以下是工作特征
				this.ToCharacter(BillDataID , billid, bd);
				

				bd.BillTable.Rows.Add(tdr);
			}
		}

		private void ToBillRCJ(int BillDataID ,int BillID , BillData bd)
		{
			// Rows are selected by both BillDataID and BillId; of the two keys, only BillId is
			// written to the target row.
			string filter = "BillDataID ="+BillDataID+" and BillId = "+BillID;
			System.Data.DataRow[] drs = this.TbBillRCJ.Select(filter);
			foreach(System.Data.DataRow dr in drs)
			{
				System.Data.DataRow tdr = bd.BillRCJ.NewRow();
				tdr[FIELD_BILLID] = dr[FIELD_BILLID];
				tdr["BillRCJID"] = dr["BillRCJID"];  
				tdr["BillRCJCode"] = dr["BillRCJCode"];  
				tdr["BillRCJName"] = dr["BillRCJName"]; 
				tdr["BillRCJSpecName"] = dr["BillRCJSpecName"]; 
				
				tdr["BillRCJUnits"] = dr["BillRCJUnits"];    
				tdr["BillRCJPrice"] = dr["BillRCJPrice"];  
				tdr["BillRCJAttrib"] = dr["BillRCJAttrib"];   
				tdr["BillRCJbMajor"] = dr["BillRCJbMajor"];   
				tdr["bZbrAdd"] = dr["bZbrAdd"];   
				tdr["bFixedPrice"] = dr["bFixedPrice"];   
				tdr["bZC"] = dr["bZC"];   
				bd.BillRCJ.Rows.Add(tdr);
			}
		}

		private void ToMajorRCJ(int BillDataID ,int BillID , BillData bd)
		{
			string filter = "BillDataID ="+BillDataID+" and BillId = "+BillID;
			// The selection matches ToBillRCJ; rows are appended in the order Select returns them.
			System.Data.DataRow[] drs = this.TbMajorRCJ.Select(filter);
			foreach(System.Data.DataRow dr in drs)
			{
				System.Data.DataRow tdr = bd.MajorRCJTable.NewRow();
				tdr[FIELD_BILLID] = dr[FIELD_BILLID];
				tdr["MajorRCJInfoID"] = dr["MajorRCJInfoID"]; 
				tdr["MajorRCJCode"] = dr["MajorRCJCode"];  
				tdr["MajorRCJName"] = dr["MajorRCJName"];    
				tdr["MajorRCJDescription"] = dr["MajorRCJDescription"]; 
				tdr["MajorRCJUnits"] = dr["MajorRCJUnits"];   
				tdr["Price"] = dr["Price"];
				tdr["bFixedPrice"] = dr["bFixedPrice"];
				tdr["bDZCL"] = dr["bDZCL"]; 
				tdr["MajorRCJAttrib"] = dr["MajorRCJAttrib"]; 
				bd.MajorRCJTable.Rows.Add(tdr);
			}
		}
		private void ToWorkInfo(int BillDataID ,int BillID , BillData bd)
		{
			string filter = "BillDataID ="+BillDataID+" and BillId = "+BillID;
			System.Data.DataRow[] drs = this.TbWorkInfo.Select(filter);
			foreach(System.Data.DataRow dr in drs)
			{
				System.Data.DataRow tdr = bd.WorkInfoTable.NewRow();
				tdr[FIELD_BILLID] = dr[FIELD_BILLID];
				tdr["WorkInfoID"] = dr["WorkInfoID"]; 
				tdr["WorkContent"] = dr["WorkContent"];
				tdr["WorkDescription"] = dr["WorkDescription"]; 
				bd.WorkInfoTable.Rows.Add(tdr);
			}
		}
		private void ToCharacter(int BillDataID ,int BillID , BillData bd)
		{
			string filter = "BillDataID ="+BillDataID+" and BillId = "+BillID;
			System.Data.DataRow[] drs = this.TbCharacter.Select(filter);
			foreach(System.Data.DataRow dr in drs)
			{
				System.Data.DataRow tdr = bd.CharacterTable.NewRow();
				tdr[FIELD_BILLID] = dr[FIELD_BILLID];
				tdr["CharacterId"] = dr["CharacterId"]; 
				tdr["CharacterName"] = dr["CharacterName"];
				tdr["CharacterValue"] = dr["CharacterValue"]; 
				bd.CharacterTable.Rows.Add(tdr);
			}
		}

	
		private int ToPageId(BillData bd)
		{
			// Adds one page row with ID 1 and returns 1, so every bill row of a document sits on
			// that single page.
			int pageid = 1;
			System.Data.DataRow tdr = bd.PageTable.NewRow();
			tdr["PageId"] = pageid;
			bd.PageTable.Rows.Add(tdr);
			return pageid;
		}

		/// <summary>
		/// NONEPRJID means no project was chosen, and PrjID then falls back to the first project.
		/// </summary>
		public const int NONEPRJID = 0;
		public const PrjData NONEDSTPD = null;

		/// <summary>
		/// The project table appears twice: "prjs" holds the whole list from the constructor, while
		/// Load reads the same file table again, filtered, into "prj".
		/// </summary>
		public const string TB_PRJS_SCR = "prjs";//文件中的名称
		public const string TB_PRJS = "prjs";//程序中的名称

		public const string TB_PRJ_SCR = "prjs";//文件中的名称
		public const string TB_PRJ = "prj";//程序中的名称
		public const string FIELD_PRJID = "prjid";
		
		public const string TB_DTXM = "Dtxm";

		public const string TB_PRJBILL = "prjBillData";//单价表、文件中的名称
		public const string FIELD_PRJBILLID = "BillDataID";//单价表中的ID
		public const string TB_BILL = "BillData";//报价表、文件中的名称
		public const string FIELD_BILLID = "BillId";//报价表中的ID
		public const string TB_BillRCJ = "BillRCJ";//工程人材机表
		public const string TB_MAJORRCJ = "MajorRCJInfoData";//甲供材料表
		public const string TB_WORKINFO = "WorkInfoData";//工程内容表
		public const string TB_CHARACTER = "CharacterData";//特征表

		public const string RL_PRJBILL_BILL = "PrjBill_Bill";
		public const string RL_PRJBILL_BILLRCJ = "PrjBill_BillRCJ";
		public const string RL_BILL_BILLRCJ = "Bill_BillRCJ";
		public const string RL_PRJBILL_MAJORRCJ = "PrjBill_MarjorRCJ";
		public const string RL_BILL_MAJORRCJ = "Bill_MarjorRCJ";

		public const string RL_PRJBILL_WORKINFO = "PrjBill_WorkInfo";
		public const string RL_BILL_WORKINFO = "Bill_WorkInfo";

		public const string RL_PRJBILL_CHARACTER = "PrjBill_Character";
		public const string RL_BILL_CHARACTER = "Bill_Character";

		private OleDbConnection _Conn = null;
		private int _PrjID = NONEPRJID;
	}
}
