/*
 * Loads one management node's quotation data for a project from a SQL Server database over OLE DB
 * into a DataSet, links the tables with named relations and copies the result into a BillData
 * object whose XML becomes the output text. DoTrans resets Billds and _XMLtext and calls
 * FillDataToBill, which runs ImportBudgetData on a fresh DataSet and walks its relations to add
 * bill, feature, work-content and material rows; BillData.XmlData is then appended to _XMLtext.
 * ConnectString, ProjectID and ManageNodeID must be set before DoTrans. Errors in each stage are
 * caught and written into _XMLtext as message text instead of being thrown. ImportBudgetData also
 * inserts bill-ID mapping rows into ##IDRelation.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Bill.Common;
using Bill.Utils;
using Bill.Common.Data;

namespace TransLib
{
	public class TransBillData:ITransToXML
	{
		/// <summary>
		/// Holds either the produced XML or error messages; the constructor sets a placeholder,
		/// DoTrans clears it, and both import and fill stages may write messages into it before the
		/// XML is appended.
		/// </summary>
		private string _XMLtext="";
		public string XMLtext
		{
			get{return _XMLtext;}
		}

		private string _ZipXMLtext="";
		public string ZipXMLtext
		{
			// Computed on every read by passing the current _XMLtext to Libs.do_ZipStr, so it
			// always reflects the latest DoTrans result rather than a stored value.
			get{return Libs.do_ZipStr(_XMLtext);}
		}

		/// <summary>
		/// Opened by ImportBudgetData for all queries and for the ##IDRelation insert.
		/// </summary>
		private string _ConnectString="";
		public string  ConnectString
		{
			get{return _ConnectString;}
			set{_ConnectString=value;}
		}
		/// <summary>
		/// Filters the management-node, budget-node and detail queries in ImportBudgetData; a null
		/// value reaches the database as an empty string through SetQueryParams.
		/// </summary>
		private string _ManageNodeID;
		public string ManageNodeID
		{
			get{return _ManageNodeID;}
			set{_ManageNodeID=value;}
		}
		private string _ProjectID;
		public string ProjectID
		{
			get{return _ProjectID;}
			set{_ProjectID=value;}
		}
		/// <summary>
		/// Replaced with a new BillData on each DoTrans call, so it holds only the last
		/// conversion's rows.
		/// </summary>
		public BillData Billds=new BillData();

		//按顺序设置查询参数
		private static void SetQueryParams(OleDbCommand cmd,params string[] values)
		{
			// The same command object is reused for several queries, so old parameters must be
			// removed or they would sit in front of the new ones and shift every position.
			cmd.Parameters.Clear();
			// OLE DB binds "?" placeholders by position, not by name; the "@p"+k names are only
			// labels, so values must be passed in the order the placeholders appear, and a null is
			// sent as "".
			for(int k=0;k<values.Length;k++)
				cmd.Parameters.AddWithValue("@p"+k,values[k]==null?"":values[k]);
		}

		#region 获取报价数据，并保存到DataSet中。
		/// <summary>
		/// Fills ds with eight tables named after their source tables and adds the relations
		/// FillDataToBill walks; on any exception the message replaces _XMLtext and ds is left with
		/// whatever was loaded so far.
		/// </summary>
		public void ImportBudgetData(DataSet ds)
		{
			string sql;
			OleDbConnection conn=null;
			OleDbCommand cmd;
			OleDbDataAdapter da;
			DataSet xds;
			try 
			{
				//取得数据库连接
				conn=new OleDbConnection(_ConnectString);
				conn.Open();

				// One command and one adapter serve all the main queries; each Fill without a
				// table name creates a table called "Table".
				cmd=new OleDbCommand();
				cmd.Connection=conn;
				da=new OleDbDataAdapter();
				xds=new DataSet();

				//取得计算格式，如果是规则计算数据为1，如果是组价计算，数据为0。
				cmd.CommandText="SELECT firu_BondingRule FROM [TenderData_2008].[dbo].[td_FileRule]\n"
					+"Where firu_ProjectID = ?";
				SetQueryParams(cmd,_ProjectID);
				da.SelectCommand=cmd;
				da.Fill(xds);
				// iRule stays 0 unless exactly one rule row exists; a DBNull value turns into ""
				// through ToString and Convert.ToInt16 then throws, ending the import through the
				// catch.
				int iRule=0;
				if(xds.Tables[0].Rows.Count==1)
					iRule=Convert.ToInt16(xds.Tables[0].Rows[0]["firu_BondingRule"].ToString());
				xds.Dispose();
				//从数据库中取得数据
				sql="SELECT * FROM [TenderData_2008].[dbo].[td_ManageNode]\n"
					+"Where mano_ManageNodeID = ? and mano_ProjectID = ?";
				cmd.CommandText=sql;
				SetQueryParams(cmd,_ManageNodeID,_ProjectID);
				da.SelectCommand=cmd;
				da.Fill(ds);
				// Renaming right after each Fill frees the name "Table", so the next Fill creates
				// a new table instead of merging its rows into this one.
				ds.Tables["Table"].TableName="td_ManageNode";
				//如果没有管理节点，则报错。
				if(ds.Tables["td_ManageNode"].Rows.Count==0)
					throw new Exception("未找到管理结构节点。");
				if(ds.Tables["td_ManageNode"].Rows.Count>1)
					throw new Exception("到管理结构节点数量大于1。");

				sql="SELECT * FROM [TenderData_2008].[dbo].[td_Project]\n"
					+"Where proj_ProjectID =  ?";
				cmd.CommandText=sql;
				SetQueryParams(cmd,_ProjectID);
				da.SelectCommand=cmd;
				da.Fill(ds);
				ds.Tables["Table"].TableName="td_Project";

				// With iRule 0 rows of buno_Type 3 are left out; any other rule value keeps them,
				// and FillDataToBill marks those rows with the attribute "模". The left join gives
				// BillID from zbre_ZBF2ID, DBNull when no relation row matches, and may return one
				// budget node several times when several relation rows match.
				if(iRule==0)
					sql="SELECT zbre_ZBF2ID AS BillID, 0 AS OrderID, * FROM [TenderData_2008].[dbo].[td_BudgetNode]\n"
						+" left outer join (select DISTINCT * from td_ZBF2Relation) as b\n"
						+" on (buno_ProjectID = zbre_ProjectID)\n"
						+" and (buno_ManageNodeID = zbre_ManageNodeID)\n"
						+" and (buno_BudgetNodeID = zbre_BudgetNodeID)\n"
						+" Where (buno_ProjectID =  ?)\n"
						+" and (buno_ManageNodeID =  ?)\n"
						+" and (buno_Type <> 3)\n"
						+" Order by buno_IdxCode";
				else
					sql="SELECT zbre_ZBF2ID AS BillID, 0 AS OrderID, * FROM [TenderData_2008].[dbo].[td_BudgetNode]\n"
						+" left outer join (select DISTINCT * from td_ZBF2Relation) as b\n"
						+" on (buno_ProjectID = zbre_ProjectID)\n"
						+" and (buno_ManageNodeID = zbre_ManageNodeID)\n"
						+" and (buno_BudgetNodeID = zbre_BudgetNodeID)\n"
						+" Where (buno_ProjectID =  ?)\n"
						+" and (buno_ManageNodeID =  ?)\n"
						+" Order by buno_IdxCode";
				cmd.CommandText=sql;
				// Project first, then node, matching the two placeholders in the WHERE clause.
				SetQueryParams(cmd,_ProjectID,_ManageNodeID);
				da.SelectCommand=cmd;
				da.Fill(ds);
				ds.Tables["Table"].TableName="td_BudgetNode";

				//必须保证BillID唯一，因为账单记录表只有管理节点ID，而无分部节点ID，所以要保证每个账单的ID唯一。
				int iMaxBillID=-1;
				// A separate command keeps cmd's text and parameters untouched; it finds the
				// highest bill ID already used by type 11 relations of this project, and new IDs
				// are numbered after it.
				OleDbCommand cmd1=new OleDbCommand();
				cmd1.Connection=conn;
				cmd1.CommandText="SELECT max (zbre_ZBF2ID) FROM td_ZBF2Relation\n"
					+	" Where (zbre_ProjectID =  ?)\n"
					+	" and (zbre_Type = 11)";
				SetQueryParams(cmd1,_ProjectID);
				OleDbDataReader dr= cmd1.ExecuteReader();
				while(dr.Read())
				{
					int itmp=-1;
					// MAX yields one row holding NULL when no relation matches, so iMaxBillID
					// stays -1 and the first new ID becomes 0.
					if(dr[0]!=DBNull.Value)
						itmp=(int)dr[0];
					iMaxBillID=itmp;
				}
				// Closed before the adapter runs further commands on the same connection, which an
				// open reader would block.
				dr.Close();

				//因为存在一对多的情况，所以需要将账单ID复制到一对多的记录上。
				int rowsCount=ds.Tables["td_BudgetNode"].Rows.Count;
				int i,j;
				for(i=0;i<rowsCount;i++)
				{
					DataRow dri=ds.Tables["td_BudgetNode"].Rows[i];
					if(dri["zbre_ZBF2ID"]!=DBNull.Value)
						for(j=i+1;j<rowsCount;j++)
						{
							DataRow drj=ds.Tables["td_BudgetNode"].Rows[j];
							if((drj["zbre_ZBF2ID"]!=DBNull.Value)
								&&((int)dri["zbre_ZBF2ID"]==(int)drj["zbre_ZBF2ID"]))
								drj["zbre_ZBF2ID"]=DBNull.Value;
						}
				}
				//将BillID置入DataTable中。
				int iOrder=1;
				// Rows without an ID get the next number after the maximum and every row gets a
				// 1-based OrderID; with a maximum of 57, IDs 5, null, null become BillIDs 5, 58,
				// 59 and OrderIDs 1, 2, 3. For rows that kept their ID, BillID already equals it
				// from the query.
				foreach(DataRow dr1 in ds.Tables["td_BudgetNode"].Rows)
				{
					if(dr1["zbre_ZBF2ID"]==DBNull.Value)
					{
						dr1["BillID"]=++iMaxBillID;	
						dr1["zbre_ZBF2ID"]=iMaxBillID;
					}
					dr1["OrderID"]=iOrder++;
				}
	
				#region 因为报价表中没有BillID，所以需要额外的方法传输BillID，此为保存BillID数据
				// The SELECT supplies the schema and existing type 11 rows; only the rows added
				// below are new, so Update inserts just those.
				DataSet xmlds=new DataSet();
				OleDbCommand xcmd=new OleDbCommand();
				xcmd.Connection=conn;
				xcmd.CommandText="SELECT * FROM [TenderData_2008].[dbo].[##IDRelation]\n"
					+	" where (IDType = 11) ";
				OleDbDataAdapter xda=new OleDbDataAdapter();
				xda.SelectCommand=xcmd;
				// The builder derives the INSERT command that xda.Update needs from xcmd's SELECT;
				// without it Update has no command for added rows.
				OleDbCommandBuilder xb=new OleDbCommandBuilder(xda);
				xda.Fill(xmlds);
				DataTable xmld=xmlds.Tables[0];
				//增加新的BillID对应行。
				foreach(DataRow drNode in ds.Tables["td_BudgetNode"].Rows)
				{
					DataRow xdr=xmld.NewRow();
					xdr["CharID"]=drNode["buno_ProjectID"];
					xdr["AssitantCharID"]=drNode["buno_ManageNodeID"];
					xdr["AssitantCharIDAnother"]=drNode["buno_BudgetNodeID"];
					xdr["IDType"]=11;
					xdr["IntID"]=drNode["BillID"];
					xmld.Rows.Add(xdr);
				}
				xda.Update(xmld);
				#endregion

				//从数据库中取得数据
				sql="td_BudgetBasicList";
				cmd.CommandText="SELECT * \n"
					+"FROM [TenderData_2008].[dbo].[" + sql + "] LEFT JOIN [TenderData_2008].[dbo].[td_BasicList]\n"
					+"ON bubl_BasicListID = bali_BasicListID and bali_ProjectID= ? \n"
					+	"Where (bubl_ProjectID = ?)\n"
					+	" and (bubl_ManageNodeID = ?)";
				// ProjectID appears twice because the join condition and the WHERE clause each
				// carry a project placeholder, followed by the node ID.
				SetQueryParams(cmd,_ProjectID,_ProjectID,_ManageNodeID);
				da.SelectCommand=cmd;
				da.Fill(ds);
				ds.Tables["Table"].TableName=sql;

				// Work-content rows for all budget nodes of the node, ordered by their index so
				// the text built later follows that order.
				sql="td_JobContent";
				cmd.CommandText="SELECT * FROM [TenderData_2008].[dbo].["+sql+"]\n"
					+"Where (joco_ProjectID = ?)\n"
					+" and (joco_ManageNodeID = ?)\n"
					+" Order by Joco_Idx";
				SetQueryParams(cmd,_ProjectID,_ManageNodeID);
				da.SelectCommand=cmd;
				da.Fill(ds);
				ds.Tables["Table"].TableName=sql;

				// Feature rows, ordered by index; FillDataToBill turns them into description text
				// and CharacterTable rows.
				sql="td_JobIdentity";
				cmd.CommandText="SELECT * FROM [TenderData_2008].[dbo].["+sql+"]\n"
					+"Where (joid_ProjectID = ?)\n"
					+" and (joid_ManageNodeID = ?)\n"
					+" Order by Joid_Idx";
				SetQueryParams(cmd,_ProjectID,_ManageNodeID);
				da.SelectCommand=cmd;
				da.Fill(ds);
				ds.Tables["Table"].TableName=sql;

				sql="td_BudgetCalc";
				cmd.CommandText="SELECT * FROM [TenderData_2008].[dbo].["+sql+"]\n"
					+"Where (buca_ProjectID = ?)\n"
					+" and (buca_ManageNodeID = ?)\n"
					+" Order by buca_IdxCode";
				SetQueryParams(cmd,_ProjectID,_ManageNodeID);
				da.SelectCommand=cmd;
				da.Fill(ds);
				ds.Tables["Table"].TableName=sql;

				// Same shape as the basic-list query above, joined to the summary list table, with
				// the same three parameter values.
				sql="td_BudgetBasicListFX";
				cmd.CommandText="SELECT * \n"
					+"FROM [TenderData_2008].[dbo].[" + sql + "] LEFT JOIN [TenderData_2008].[dbo].[td_BasicListFX]\n"
					+"ON bbfx_BasicListID = blfx_BasicListFXID and blfx_ProjectID= ? \n"
					+	"Where (bbfx_ProjectID = ?)\n"
					+	" and (bbfx_ManageNodeID = ?)";
				SetQueryParams(cmd,_ProjectID,_ProjectID,_ManageNodeID);
				da.SelectCommand=cmd;
				da.Fill(ds);
				ds.Tables["Table"].TableName=sql;

				// Everything below works on the in-memory DataSet; closing again in finally has no
				// effect on an already closed connection.
				conn.Close();

				DataColumn dca,dcb,dcc,dcd,dce,dcf,dcg,dch,dci,dcj,dck,dcl,dcm,dcn,dco,dcp,dcq,dcr,dcs,dct,dcu,dcv,dcw,dcx,dcy,dcz,dcaa;
				dca=ds.Tables["td_Project"].Columns["proj_ProjectID"];
				dcb=ds.Tables["td_ManageNode"].Columns["mano_ProjectID"];
				dcc=ds.Tables["td_ManageNode"].Columns["mano_ManageNodeID"];
				dcd=ds.Tables["td_BudgetNode"].Columns["buno_ProjectID"];
				dce=ds.Tables["td_BudgetNode"].Columns["buno_ManageNodeID"];
				dcf=ds.Tables["td_BudgetNode"].Columns["buno_BudgetNodeID"];
				dcg=ds.Tables["td_BudgetNode"].Columns["buno_ParentID"];
	
				dch=ds.Tables["td_JobContent"].Columns["joco_ProjectID"];
				dci=ds.Tables["td_JobContent"].Columns["joco_ManageNodeID"];
				dcj=ds.Tables["td_JobContent"].Columns["joco_BudgetNodeID"];
				dck=ds.Tables["td_JobContent"].Columns["joco_JobContentID"];
	
				dcl=ds.Tables["td_JobIdentity"].Columns["joid_ProjectID"];
				dcm=ds.Tables["td_JobIdentity"].Columns["joid_ManageNodeID"];
				dcn=ds.Tables["td_JobIdentity"].Columns["joid_BudgetNodeID"];
				dco=ds.Tables["td_JobIdentity"].Columns["joid_JobIdentityID"];
	
				dcp=ds.Tables["td_BudgetBasicList"].Columns["bubl_ProjectID"];
				dcq=ds.Tables["td_BudgetBasicList"].Columns["bubl_ManageNodeID"];
				dcr=ds.Tables["td_BudgetBasicList"].Columns["bubl_BudgetNodeID"];
				dcs=ds.Tables["td_BudgetBasicList"].Columns["bubl_BasicListID"];
	
				dct=ds.Tables["td_BudgetCalc"].Columns["buca_ProjectID"];
				dcu=ds.Tables["td_BudgetCalc"].Columns["buca_ManageNodeID"];
				dcv=ds.Tables["td_BudgetCalc"].Columns["buca_BudgetNodeID"];
				dcw=ds.Tables["td_BudgetCalc"].Columns["buca_QuotaID"];
				dcx=ds.Tables["td_BudgetBasicListFX"].Columns["bbfx_ProjectID"];
				dcy=ds.Tables["td_BudgetBasicListFX"].Columns["bbfx_ManageNodeID"];
				dcz=ds.Tables["td_BudgetBasicListFX"].Columns["bbfx_BudgetNodeID"];
				dcaa=ds.Tables["td_BudgetBasicListFX"].Columns["bbfx_BasicListID"];
	
				// Composite keys: project plus management node, and project plus management node
				// plus budget node, used to tie child tables to their parent rows.
				DataColumn[] dcas={dcb,dcc};
				DataColumn[] dcas1={dcd,dce};
				DataColumn[] dcas2={dcd,dce,dcf};
				DataColumn[] dcas3={dch,dci,dcj};
				DataColumn[] dcas4={dcl,dcm,dcn};
				DataColumn[] dcas5={dcp,dcq,dcr};
				DataColumn[] dcas6={dct,dcu,dcv};
				DataColumn[] dcas7={dcx,dcy,dcz};
	
				//建立表之间的关系
				ds.Relations.Add("项目-管理",dca,dcb,false);
				ds.Relations.Add("管理-分部",dcas,dcas1,false);
				ds.Relations.Add("分部-工作内容",dcas2,dcas3,false);
				ds.Relations.Add("分部-特征表",dcas2,dcas4,false);
				ds.Relations.Add("分部-工料机",dcas2,dcas5,false);
				// Self relation inside td_BudgetNode linking a node to its parent by budget node
				// ID alone.
				ds.Relations.Add("分部-子分部",dcf,dcg,false);
				ds.Relations.Add("分部-定额",dcas2,dcas6,false);
				ds.Relations.Add("分部-工料机汇总",dcas2,dcas7,false);
			}
			catch(Exception e)
			{
				// Replaces any earlier text; FillDataToBill continues with the partly filled ds
				// and may add its own message.
				_XMLtext="导入数据异常：\n"+e.Message+"\n";
			}
			finally
			{
				// Closing the connection also closes a data reader left open on it.
				if(conn!=null)
					conn.Close();
			}

		}

		#endregion

		/// <summary>
		/// 将报价数据填写到BillData中
		/// </summary>
		private void FillDataToBill(BillData billds)
		{
			// ImportBudgetData reports failure only through _XMLtext, so after a failed import the
			// table lookups below can return null and the catch at the end appends a second
			// message.
			DataSet ds=new DataSet();
			ImportBudgetData(ds);
			DataTable dt;
			DataRow dr,newdr;

			
			try
			{
				#region 将第一个手工编制则单文件部分填写到BillData中
				dt=ds.Tables["td_ManageNode"];
				// Checked again because ImportBudgetData renames the node table before its own
				// count check, so after a failed import the table can still exist with zero or
				// several rows.
				if(dt.Rows.Count!=1)
				{
					if(dt.Rows.Count==0)
						throw new Exception("管理节点数量为0。");
					if(dt.Rows.Count>1)
						throw new Exception("存在多个管理节点。");
					if(dt.Rows.Count<0)
						throw new Exception("管理节点数为负。");
				}
				// One property row per bill file, taking name and code from the node; the other
				// values are fixed.
				dr=dt.Rows[0];
				newdr=billds.BillDataProperty.NewRow();
				newdr["BillFileName"]=dr["mano_Name"];
				newdr["BillCode"]=dr["mano_Code"];
				newdr["PageSize"]=30;
				newdr["IsDistributed"]=false;
				newdr["BillFileVersion"]=2;
				newdr["BillMemo"]="";
				billds.BillDataProperty.Rows.Add(newdr);
				#endregion
				
				#region 将Page部分填写到BillData中
				//增加一个页
				newdr=billds.PageTable.NewRow();
				newdr["PageID"]=0;
				newdr["PageCode"]="";
				newdr["PageSum"]=0;
				newdr["PageHeader"]="";
				newdr["PageFooter"]="";
				newdr["PageBillName"]="";
				newdr["PageBillCode"]="";
				newdr["PagePartName"]="";
				newdr["bBidAdd"]=false;
				billds.PageTable.Rows.Add(newdr);
				#endregion

				#region 将文本样式信息填写到BillData中
				// Four heading styles with HeadIDs 1 to 4 and font sizes falling from 10 to 7.
				newdr=billds.HeadTable.NewRow();
				newdr["HeadID"]=1;
				newdr["HeadName"]="清单";
				newdr["FontName"]="宋体";
				newdr["FontSize"]=10;
				newdr["Bold"]=true;
				newdr["Italic"]=false;
				newdr["Underline"]=false;
				newdr["FontColor"]=System.Drawing.Color.Black;
				newdr["BackColor"]=System.Drawing.Color.White;
				newdr["Align"]=1;
				billds.HeadTable.Rows.Add(newdr);
				newdr=billds.HeadTable.NewRow();
				newdr["HeadID"]=2;
				newdr["HeadName"]="分部";
				newdr["FontName"]="宋体";
				newdr["FontSize"]=9;
				newdr["Bold"]=true;
				newdr["Italic"]=false;
				newdr["Underline"]=false;
				newdr["FontColor"]=System.Drawing.Color.Black;
				newdr["BackColor"]=System.Drawing.Color.White;
				newdr["Align"]=1;
				billds.HeadTable.Rows.Add(newdr);
				newdr=billds.HeadTable.NewRow();
				newdr["HeadID"]=3;
				newdr["HeadName"]="标题3";
				newdr["FontName"]="宋体";
				newdr["FontSize"]=8;
				newdr["Bold"]=true;
				newdr["Italic"]=false;
				newdr["Underline"]=false;
				newdr["FontColor"]=System.Drawing.Color.Black;
				newdr["BackColor"]=System.Drawing.Color.White;
				newdr["Align"]=1;
				billds.HeadTable.Rows.Add(newdr);
				newdr=billds.HeadTable.NewRow();
				newdr["HeadID"]=4;
				newdr["HeadName"]="标题4";
				newdr["FontName"]="宋体";
				newdr["FontSize"]=7;
				newdr["Bold"]=true;
				newdr["Italic"]=false;
				newdr["Underline"]=false;
				newdr["FontColor"]=System.Drawing.Color.Black;
				newdr["BackColor"]=System.Drawing.Color.White;
				newdr["Align"]=1;
				billds.HeadTable.Rows.Add(newdr);
				#endregion

				#region 将Bill的内容部分填写到BillData中
				DataRow[] drs=dr.GetChildRows("管理-分部");
				// All child rows share the one node's ID, so the reset fires only on the first row
				// and iBillIdx then counts through the whole node.
				string sManageNodeID="";
				int iBillIdx=1;
				foreach(DataRow drtmp in drs) 
				{		
					if(sManageNodeID!=drtmp["buno_ManageNodeID"].ToString())
					{
						iBillIdx=1;
						sManageNodeID=drtmp["buno_ManageNodeID"].ToString();
					}

					// The row is added first and filled in place.
					newdr=billds.BillTable.NewRow();
					billds.BillTable.Rows.Add(newdr);

					// Cast relies on ImportBudgetData having given every budget node row an
					// integer BillID.
					int iBillID=(int)drtmp["BillID"];
					newdr["BillID"]=iBillID;
					newdr["PageID"]=0;
					newdr["BillOriginID"]=-1;
					newdr["Idx"]=drtmp["buno_Idx"];
					newdr["BillIdx"]=iBillIdx;
					newdr["OrderCode"]=drtmp["OrderID"];
					newdr["Code"]=drtmp["buno_Code"];
					newdr["BillName"]=drtmp["buno_Name"];
					newdr["BillOriginName"]=drtmp["buno_Name"];
					newdr["BudgetNodeID"]=drtmp["buno_BudgetNodeID"];
					newdr["ParentID"]=drtmp["buno_ParentID"];
					newdr["IdxCode"]=drtmp["buno_IdxCode"];
					newdr["Type"]=drtmp["buno_Type"];
					newdr["FullBillName"]=drtmp["buno_Name"];
					// sTZ collects feature and work-content text for this node; only type 2 rows
					// later store it as the description.
					string sTZ;
					sTZ="";
					newdr["BillCharacter"]="";
					newdr["Units"]=drtmp["buno_Unit"];
					newdr["Amount"]=drtmp["buno_Amount"];
					newdr["ZbrAmount"]=0;
					newdr["BillWorkInfo"]="";
					newdr["Price"]=0;
					newdr["GLF"]=0;
					newdr["LR"]=0;
					newdr["SJ"]=0;
					newdr["UFPrice"]=0;
					newdr["MarkUp"]=0;
					newdr["Total"]=0;
					newdr["Rules"]=drtmp["buno_CalculateRule"];
					newdr["bFx"]=drtmp["buno_IsPriceAnalysis"];
					newdr["bNeedFx"]=true;
					// A null print flag becomes false.
					if(drtmp["buno_PrintFx"]==System.DBNull.Value)
						newdr["PrintFx"]=false;
					else
						newdr["PrintFx"]=drtmp["buno_PrintFx"];
					newdr["SGMethod"]=drtmp["buno_SGMethod"];
					// The full origin code is used when present and non-empty; otherwise the short
					// origin code.
					if(drtmp["buno_OriginFullCode"]==System.Convert.DBNull)
						newdr["OriginCode"]=drtmp["buno_OriginCode"];
					else if(drtmp["buno_OriginFullCode"].ToString()=="")
						newdr["OriginCode"]=drtmp["buno_OriginCode"];
					else
						newdr["OriginCode"]=drtmp["buno_OriginFullCode"];
					
					// Type 3 rows only exist here when the project's rule value was nonzero.
					if((int)drtmp["buno_Type"]==3)
						newdr["BillAttrib"]="模";
					else
						newdr["BillAttrib"]="";
					#region 将分部的内容部分填写到BillData中
					//将专业特征填写到BillData中
					DataRow[] cdrs=drtmp.GetChildRows("分部-特征表");
					// Each feature adds "\r\nName :\r\n\tValue"; a feature A with value B gives
					// "\r\nA :\r\n\tB".
					foreach(DataRow cdr in cdrs)
					{
						sTZ=sTZ+"\r\n"+ cdr["joid_Name"] + " :";
						sTZ=sTZ+"\r\n\t"+ cdr["joid_Value"];
					}
					// A second pass writes one CharacterTable row per feature, keyed by the bill
					// ID.
					foreach(DataRow cdr in cdrs) 
					{
						DataRow newcdr=billds.CharacterTable.NewRow();
						billds.CharacterTable.Rows.Add(newcdr);
						newcdr["BillID"]=iBillID;
						newcdr["CharacterId"]=cdr["joid_Idx"];
						newcdr["CharacterName"]=cdr["joid_Name"];
						newcdr["CharacterValue"]=cdr["joid_Value"];
					}
					//处理工作内容
					DataRow[] cdrs1=drtmp.GetChildRows("分部-工作内容");
					// Work content is appended like features but without the colon after the name.
					foreach(DataRow cdr in cdrs1)
					{
						sTZ=sTZ+"\r\n"+cdr["joco_Name"] ;
						sTZ=sTZ+"\r\n\t"+cdr["joco_Value"] ;
					}
					foreach(DataRow cdr in cdrs1)
					{
						DataRow newcdr=billds.WorkInfoTable.NewRow();
						billds.WorkInfoTable.Rows.Add(newcdr);
						newcdr["BillID"]=iBillID;
						newcdr["WorkInfoID"]=cdr["joco_Idx"];
						newcdr["WorkContent"]=cdr["joco_Name"];
						newcdr["WorkDescription"]=cdr["joco_Value"];
					}
					
					#region 报表对工料机分类，对于自购/厂购/认价取消了，明细表也做此变更
					//显示清单对应的工料机
					DataRow[] rdrs=drtmp.GetChildRows("分部-工料机");
					string sCode="";
					
					foreach(DataRow rdr in rdrs)
					{
						// A basic-list row without a matching td_BasicList entry has DBNull here
						// and the cast throws, ending the whole fill through the outer catch.
						int iState=(int)rdr["bali_State"];
						
						DataRow newrdr=billds.BillRCJ.NewRow();
						billds.BillRCJ.Rows.Add(newrdr);
						newrdr["BillID"]=iBillID;
						sCode=rdr["bali_EnCode"].ToString();
						newrdr["BillRCJCode"]=sCode;
						
						newrdr["BillRCJName"]=rdr["bali_Name"];
						string name="";
						// A null spec becomes empty, and NUL characters are removed from a present
						// one.
						if(rdr["bali_Spec"]!=System.Convert.DBNull)
						{
							name=rdr["bali_Spec"].ToString();
							name=name.Replace("\0","");
						}
						newrdr["BillRCJSpecName"]=name;
						newrdr["BillRCJUnits"]=rdr["bali_Unit"];
						newrdr["BillRCJAmount"]=0;
						newrdr["BillRCJFBType"]=rdr["bali_BuyType"];
						newrdr["BillRCJFBPerson"]=rdr["bali_Buyer"];
						newrdr["BillRCJZbrPrice"]=rdr["bali_Price"];

						// A null quantity is stored as 0.
						newrdr["BillRCJZbrAmount"]=(rdr["bubl_Amount"]==System.Convert.DBNull)?(0):(rdr["bubl_Amount"]);
						newrdr["BillRCJTotal"]=0;
						newrdr["BasicListID"]=rdr["bali_BasicListID"];
						int iType=0;
						if(rdr["bali_Type"]!=null&&rdr["bali_Type"]!=DBNull.Value)
							iType=(int)rdr["bali_Type"];
						string sType;
						// Codes 1, 2 and 3 map to the three resource labels; any other code,
						// including null, gets the fallback label.
						switch (iType)
						{
							case 1:
								sType="人工";
								break;
							case 2:
								sType="材料";
								break;
							case 3:
								sType="机械";
								break;
							default:
								sType="未知类型";
								break;
						}
						newrdr["BillRCJAttrib"]=sType;
						newrdr["BillRCJbMajor"]=true;
						newrdr["bZC"]=false;
						newrdr["bZbrAdd"]=true;
						newrdr["bFixedPrice"]=((int)rdr["bali_State"]==1);

						// States 1 to 3 mark the item as main material and add a MajorRCJTable
						// row; the bill row's main-material text, price and amount are overwritten
						// by each such item, so the last one in child order remains.
						switch (iState)
						{
							case 1:
							case 2:
							case 3:
								newrdr["bZC"]=true;
								DataRow newdr1=billds.MajorRCJTable.NewRow();
								billds.MajorRCJTable.Rows.Add(newdr1);
								newdr1["BillID"]=iBillID;
								sCode=rdr["bali_EnCode"].ToString();
								newdr1["MajorRCJCode"]=sCode;
								newdr1["MajorRCJName"]=rdr["bali_Name"];
								newdr1["MajorRCJDescription"]=rdr["bali_Spec"];
								newdr1["MajorRCJUnits"]=rdr["bali_Unit"];
								newdr1["MajorRCJFBType"]=rdr["bali_BuyType"];
								newdr1["MajorRCJFBPerson"]=rdr["bali_Buyer"];
								newdr1["Price"]=rdr["bali_Price"];
								newdr1["Amount"]=rdr["bubl_Amount"];
								newdr1["bFixedPrice"]=((int)rdr["bali_State"]==1);
								newdr["bFixedPrice"]=newdr1["bFixedPrice"];
								newdr1["bDZCL"]=false;
								newdr1["MajorRCJAttrib"]=sType;
								newdr1["BasicListID"]=rdr["bali_BasicListID"];
								newdr["BillMRCJ"]=newdr1["MajorRCJName"].ToString()+newdr1["MajorRCJDescription"].ToString();
								newdr["BillOriginMRCJ"]=newdr["BillMRCJ"];
								newdr["MMatPrice"]=newdr1["Price"];
								newdr["MMatAmount"]=newdr1["Amount"];
								break;
							default:
								break;
						}
					}
					//用工料机汇总数据填写该明细的工料机
					DataRow[] rdr2=drtmp.GetChildRows("分部-工料机汇总");
					// Summary rows are filled completely before being added, unlike the rows
					// above.
					foreach(DataRow drTmp in rdr2)
					{
						DataRow newrdr2=billds.BillRCJZB.NewRow();
						newrdr2["BillId"]=iBillID;
						newrdr2["BillRCJCode"]=drTmp["blfx_Code"].ToString();
						newrdr2["BillRCJName"]=drTmp["blfx_Name"];
						string name="";
						if(drTmp["blfx_Spec"]!=System.Convert.DBNull)
						{
							name=drTmp["blfx_Spec"].ToString();
							name=name.Replace("\0","");
						}
						newrdr2["BillRCJSpecName"]=name;
						newrdr2["BillRCJUnits"]=drTmp["blfx_Unit"];
						newrdr2["BillRCJAmount"]=drTmp["bbfx_Amount"];
						newrdr2["BillRCJPrice"]=drTmp["blfx_Price"];
						try
						{
							// Total is amount times price, for example 2.5 × 40 = 100; a value
							// that cannot convert, such as DBNull, leaves the total unset.
							newrdr2["BillRCJTotal"]=Convert.ToDouble(drTmp["bbfx_Amount"])*Convert.ToDouble(drTmp["blfx_Price"]);
						}
						catch
						{
							//默认0
						}
						newrdr2["BasicListID"]=drTmp["blfx_BasicListID"];
						newrdr2["BasicListFXID"]=drTmp["blfx_BasicListFXID"];
						int iType=0;
						if(drTmp["blfx_Type"]!=null&&drTmp["blfx_Type"]!=DBNull.Value)
							iType=(int)drTmp["blfx_Type"];
						string sType;
						switch (iType)
						{
							case 1:
								sType="人工";
								break;
							case 2:
								sType="材料";
								break;
							case 3:
								sType="机械";
								break;
							default:
								sType="未知类型";
								break;
						}
						newrdr2["BillRCJAttrib"]=sType;

						billds.BillRCJZB.Rows.Add(newrdr2);
					}
					#endregion
					#endregion

					#region 以下处理说明文字
					//根据TaskType 生成不同的内码
					switch ((int)drtmp["buno_Type"])
					{
						case 0://TaskType is null, it is Bill
							newdr["Units"]=1;
							newdr["BillDescription"]="";
							break;
						case 1://专业措施
							newdr["Units"]=2;
							newdr["BillDescription"]="";
							break;
						case 2://工程量
							newdr["Units"]=drtmp["buno_Unit"];
							iBillIdx=iBillIdx+1;
							if(sTZ!="")
							{
								// sTZ begins with "\r\n", so the header and underline sit on their
								// own lines above the entries.
								sTZ="项目特征\r\n========"+sTZ;
								newdr["BillDescription"]=sTZ;
							}
							break;
						default:
							break;
					}
					#endregion
				}
				#endregion
			}
			catch(Exception e)
			{
				// Appended, so an import message written earlier is kept in front.
				_XMLtext=_XMLtext+"生成数据异常：\n"+e.Message+"\n";
			}
			
			
		}
		#region 主要对外接口
		/// <summary>
		/// XmlData is appended even when the earlier stages wrote error messages, so the result can
		/// be message text followed by the XML of a partly filled BillData; this catch replaces all
		/// of it.
		/// </summary>
		public void DoTrans()
		{
			try
			{
				Billds=new BillData();
				_XMLtext="";
				FillDataToBill(Billds);
				_XMLtext+=Billds.XmlData;
			}
			catch(Exception e)
			{
				_XMLtext="转换异常：\n"+e.Message+"\n";
			}
		}
		#endregion
		public TransBillData()
		{
			// Placeholder text returned by XMLtext until DoTrans runs.
			_XMLtext="未转换";
		}

		public void dis()
		{
		}

	}

}
