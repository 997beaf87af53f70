/*
 * Exports a project from a Jet database over OLE DB and pages its unit-work bill documents.
 * Distribute reads the method mode, runs the DAhelper cleanup and lists the undistributed bills.
 * For each bill, DistributeBillData unzips the document, updates RCJ prices and runs
 * DoDistributeBillDoc, which builds a node tree, splits overfull nodes with FitToPage and lays
 * rows onto 29-row pages; it then zips the result and writes it back. GetPrjData loads the project
 * tables into a PrjData set, and SavePrjData writes that set as a compressed GB2312 XML package.
 * Most methods share the cached sysConn connection and dispose it when finished, and its getter
 * reopens it on the next use.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;

using System.IO;
using System.Text;
using System.Windows.Forms;
using Bill.Common.Data;
using Bill.Utils;
using bill.dataAccess;
using bill.dataAccess.Tools;


namespace TransLib
{
	/// <summary>
	/// BillDistribution 的摘要说明。
	/// </summary>
	public class ProjectDistribution:IDistributeProject
	{
		/// <summary>
		/// Setting this through MDBFileName rebuilds the Jet connection string that sysConn uses.
		/// </summary>
		private string _MDBFileName;
		private string _ConnectionString;
		private string _UserFile;
		public string MDBFileName {
			get {return _MDBFileName;}
			set
			{
				//存起MDB文件的名字，供发包溴使用
				_MDBFileName = value;
				// The share mode lets other programs keep the same file open while this class
				// reads and writes it.
				_ConnectionString ="Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+ _MDBFileName + ";Mode=ReadWrite|Share Deny None;";
			}
		}
		public string ConnectionString
		{
			set	{_ConnectionString=value;}
			get	{
					// The getter rebuilds the string from _MDBFileName, so any value given to the
					// setter is replaced whenever this getter runs.
					_ConnectionString ="Provider=Microsoft.Jet.OLEDB.4.0;Data Source="+ _MDBFileName + ";Mode=ReadWrite|Share Deny None;";
					return _ConnectionString;
				}
		}
		#region ProjectDistribution


		/// <summary>
		/// Shared connection created lazily by sysConn; callers dispose it after each operation and
		/// the getter opens it again.
		/// </summary>
		private OleDbConnection _sysConn = null;

		private OleDbConnection _userConn = null;

		/// <summary>
		/// Runs Distribute and rethrows any exception from it, including those from its first
		/// phase.
		/// </summary>
		public bool DistributeProject(int prjid)
		{

			bool bResult = false;
			try
			{
				bResult = Distribute(prjid);
				return bResult;
			}
			catch(Exception ex)
			{
				throw ex;
			}

		}
		/// <summary>
		/// Loads the project through GetPrjData and packs it with SavePrjData, showing a message
		/// box for the outcome; any exception is swallowed and returns false.
		/// </summary>
		public bool ExportFile(int prjid,string FileName)
		{
			try
			{
				Bill.Common.Data.PrjData pd = GetPrjData(prjid);
				if(pd == null)
				{
					MessageBox.Show("生成招标文件失败");
					return false;
				}

				if(SavePrjData(pd,FileName))
					MessageBox.Show("成功生成招标文件");
				else
				{
					MessageBox.Show("生成招标文件失败,请检查磁盘空间是否足够");
					return false;
				}
				return true;
			}
			catch(Exception ex)
			{
				string sEx = ex.Message;
				return false;
			}
		}
		/// <summary>
		/// Returns the first column of the first row, or null when the query fails; ExecuteScalar
		/// also gives null when no row matches. The shared connection is disposed in every case.
		/// </summary>
		public object SelectSingle(string sSql)
		{
			OleDbConnection sysConn = this.sysConn;
			OleDbCommand cm = new OleDbCommand(sSql,sysConn);
			object o = null;
			try
			{
				o = cm.ExecuteScalar();
				return o;
			}
			catch(System.Exception ex)
			{
				Debug.Write(ex.Message);
				return null;
			}
			finally
			{
				sysConn.Dispose();
				cm.Dispose();
			}
		}
		private string GetPrjBillData(int prjid,int billDataID)
		{
			// When no row matches, SelectSingle returns null and ToString throws; a DBNull
			// document becomes an empty string.
			return SelectSingle("select BillDataDoc from prjBillData where prjid="+prjid.ToString()+" and billDataID="+billDataID.ToString()).ToString();
		}
		private void UpdatePrjRCJ(OleDbConnection conn,int prjid,int billid,string billcode,Bill.Common.Data.BillData bd)
		{
			bill.dataAccess.UpdateRCJPriceHlp u = new bill.dataAccess.UpdateRCJPriceHlp(conn,prjid,billid,billcode,bd);
			u.Execute();
		}
		/// <summary>
		/// The command builder derives the UPDATE statement from this select, so the key columns
		/// must stay in the column list. An empty doc leaves the row unchanged, and Update then
		/// writes nothing but still returns true. If no row matches, Rows[0] throws and the method
		/// returns false.
		/// </summary>
		private bool UpdatePrjBillData(int prjid,int billDataID,string doc)
		{
			//更新prjbilldata
			string sSql = "select prjid,billDataID, BillDataDoc from prjBillData where prjid="+prjid.ToString() +" and billDataID="+billDataID.ToString();
			DataSet ds = new DataSet();
			OleDbConnection sysConn = this.sysConn;
			OleDbDataAdapter da = new OleDbDataAdapter(sSql,sysConn);
			da.Fill(ds);
			OleDbCommandBuilder cmdbd = new OleDbCommandBuilder(da);
			try
			{
				if(doc != "")
					ds.Tables[0].Rows[0]["BillDataDoc"] = doc;
				da.Update(ds);
				return true;
			}
			catch(System.Exception ex)
			{
				Debug.Write(ex.Message);
				return false;
			}
			finally
			{
				ds.Dispose();
				da.Dispose();
				cmdbd.Dispose();
				sysConn.Dispose();
			}

		}
		/// <summary>
		/// Brings every undistributed bill document into the form that DumpPrjData packs. A single
		/// BillData with its rules disconnected is reused for every row.
		/// </summary>
		private void PrepareBillData(int prjid)
		{

			/*
			遍历所有的单位工程清单，将没有规则性的转成有规则性的清单
			交给让生成算法生成相关的内容
			*/
			OleDbConnection sysConn = this.sysConn;
			Bill.Common.Data.BillData bd = new Bill.Common.Data.BillData();
			bd.DisconnectRules();
			DataSet ds = GetBillDataList(prjid,-1);
			try
			{
				foreach( DataRow dr in ds.Tables["BillData"].Rows)
				{
					int billdataid = (int)dr["BillDataID"];
					string billdatacode = dr["BillDataCode"].ToString();
					string doc  = GetPrjBillData(prjid,billdataid);
					int orilen = doc.Length;
					// UnZipBillDataDoc returns its input when it cannot decompress, so a changed
					// length shows that the stored text was compressed.
					doc = UnZipBillDataDoc(doc);
					if(doc.IndexOf("BillFileVersion")==-1)
					{
						bd.XmlData = doc;
						Bill.Common.Data.BillData.ConvertbNeedFx(bd);
						doc =  bd.XmlData;
						UpdatePrjRCJ(this.sysConn,prjid,billdataid,billdatacode,bd);
						UpdatePrjBillData(prjid,billdataid,doc);
					}
					else
					{
						// Versioned documents are saved only when they were compressed, so they
						// are stored unzipped; RCJ update errors here are only logged.
						if( doc.Length!= orilen)
							UpdatePrjBillData(prjid,billdataid,doc);
						bd.XmlData = doc;
						try
						{
							UpdatePrjRCJ(this.sysConn,prjid,billdataid,billdatacode,bd);
						}
						catch(System.Exception ex)
						{
							Debug.Write(ex);
						}

						
					}
				}
			}
			finally
			{
				sysConn.Dispose();
				ds.Dispose();
				bd.Dispose();
			}
		}

		/// <summary>
		/// Drops the last dot-separated segment: "1.2.3" gives "1.2", and "5" gives "".
		/// </summary>
		private string GetParentRowNum(string rownum)
		{
			/*
			1.2.3
			*/
			string[] copiedData = rownum.Split(new char[]{'.'});
			string reValue = "";
			for (int i=0; i < copiedData.Length-1; i++)
			{
				if(reValue!="")
					reValue +=".";
				reValue += copiedData[i];
			}
			return reValue;
			
		}

		/// <summary>
		/// Removes prjMethod rows whose parent RowNum is not in the table. Levels are processed in
		/// ascending order, so removing a level-2 row orphans its level-3 rows, and the next pass
		/// removes them. Only levels 2 through 9 are checked.
		/// </summary>
		private void ClearInvalidMethod(PrjData pd)
		{
			DataView dv1 = pd.DefaultViewManager.CreateDataView(pd.prjMethod);
			DataView dv2 = pd.DefaultViewManager.CreateDataView(pd.prjMethod);
			// The Sort makes dv2.Find search on RowNum.
			dv2.Sort = "RowNum";
			for(int i = 2;i<10;i++)
			{
				dv1.RowFilter = "Levels="+i.ToString();
				// Iterating backwards keeps the indexes not yet visited valid while rows are
				// removed.
				for(int j= dv1.Count-1;j>=0;j--)
				{
					DataRowView dr = dv1[j];
					string rownum = dr["RowNum"].ToString();
					
					string f =GetParentRowNum(rownum);
					if(dv2.Find(f)==-1)
					{
						pd.prjMethod.Rows.Remove(dr.Row);
					}
				}
			}
		}

		/// <summary>
		/// PrepareBillData runs first so the bill documents copied into PrjData are already in
		/// their converted and uncompressed form. Every table is filled by name through one adapter
		/// whose command text is swapped before each fill. On any error a message box is shown and
		/// null is returned.
		/// </summary>
		private PrjData DumpPrjData(int prjid)
		{
			OleDbConnection sysConn = this.sysConn;
			PrjData d = null;
			try
			{
				PrepareBillData(prjid);

				PrjData data=new PrjData();
				data.BeginInit();
				string sSql ="select * from prjs where prjid="+prjid.ToString();
				OleDbDataAdapter da = new OleDbDataAdapter(sSql,this.sysConn);

				da.Fill(data,"PrjInfo");

				data.ZbFileDate = DateTime.Now.ToString();

				// A missing pact mode gets a fixed default before export.
				if(data.prjInfo.Count > 0 && data.prjInfo.Rows[0]["PrjPactMode"] == System.DBNull.Value)
					data.prjInfo.Rows[0]["PrjPactMode"] = "单价" ;

				sSql = "select * from dtxm where prjid="+prjid.ToString();
				da.SelectCommand.CommandText = sSql;
				da.Fill(data,"Dtxm");
				sSql = "select * from prjBillData where prjid="+prjid.ToString();
				da.SelectCommand.CommandText = sSql;
				da.Fill(data,"PrjBill");

				sSql = "select * from PrjEQBill where OrderCode<>'' and PrjID="+prjid.ToString();
				da.SelectCommand.CommandText = sSql;
				da.Fill(data,"PrjEQBill");
				sSql = "select * from prjMaterialPara where PrjID="+prjid.ToString();
				da.SelectCommand.CommandText = sSql;
				da.Fill(data,"PrjMaterialPara");

				sSql = "select * from prjMethod where name <>'' and RowNum<>'' and prjid="+prjid.ToString();
				da.SelectCommand.CommandText = sSql;
				da.Fill(data,"PrjMethod");
				//删除没有父行的子目

				ClearInvalidMethod(data);

				//计算程序需要，需要保留所有的子目
				sSql = "select * from PrjMethodRCJ where RowNum<>''";
				da.SelectCommand.CommandText = sSql;
				da.Fill(data,"PrjMethodRCJ");

				sSql = "select * from prjOther where prjid="+prjid.ToString()+ " order by PrjOtherID";
				da.SelectCommand.CommandText = sSql;
				da.Fill(data,"PrjOther");
				data.PreparePrjData(prjid);

				sSql = "select * from prjOtherFX where prjotherfxcode <>'' and prjid="+prjid.ToString();
				da.SelectCommand.CommandText = sSql;
				da.Fill(data,"PrjOtherFX");

				sSql = "select * from lxxm where prjid="+prjid.ToString();
				da.SelectCommand.CommandText = sSql;
				da.Fill(data,"LXXM");

                sSql = "select * from PrjFee where prjid=" + prjid.ToString();
                da.SelectCommand.CommandText = sSql;
                da.Fill(data, "PrjFee");


				// Keeps price rows with no bill code, or with the code of one of this project's
				// bills.
				sSql = string.Format("select * from PrjRCJPrice where name<>''and  prjid={0} and (billcode ='' or  billcode is null or (billcode in (select billdatacode from prjbilldata where prjid={0})))",prjid);
				da.SelectCommand.CommandText = sSql;
				da.Fill(data,"PrjRCJPrice");
                //PrjMajorRCJ主要材料单价

                sSql = string.Format("select * from PrjMajorRCJ where rownum<>'' and prjid={0} and (billcode ='' or  billcode is null or (billcode in (select billdatacode from prjbilldata where prjid={0})))", prjid);
				da.SelectCommand.CommandText = sSql;
				da.Fill(data,"PrjMajorRCJ");

                sSql = string.Format("select * from PrjCortrolParam where prjid={0}", prjid);
                da.SelectCommand.CommandText = sSql;
                da.Fill(data, "PrjCortrolParam");

                sSql = string.Format("select * from PrjOtherCost where prjid={0}", prjid);
                da.SelectCommand.CommandText = sSql;
                da.Fill(data, "PrjOtherCost");


				// Marks every loaded row as unchanged before EndInit completes the data set.
				data.AcceptChanges();
				data.EndInit();
				d = data;
			}
			catch(System.Exception ex)
			{
				Debug.Write(ex.Message);
				MessageBox.Show(ex.Message);
				d = null;
			}
			finally
			{
				sysConn.Dispose();
			}
			return d;
		}
		public PrjData GetPrjData(int prjid)
		{
			return DumpPrjData(prjid);
		}
		/// <summary>
		/// Writes the uncompressed XML with its schema directly to dst.
		/// </summary>
		public bool SavePrjXmlData(int prjid,string dst)
		{
			try
			{
				PrjData pd = GetPrjData(prjid);
				if(pd == null)
					return false;
				pd.WriteXml(dst,XmlWriteMode.WriteSchema);
				return true;
			}
			catch(Exception ex)
			{
				string sEx = ex.Message;
				return false;
			}
		}
    //数据包在这里产生
		public bool SavePrjData(PrjData pd,string dst)
		{
			try
			{
				string n = dst + ".xml";
				using(StreamWriter sw = new StreamWriter(n,false,Encoding.GetEncoding("GB2312")))
				{
					pd.WriteXml(sw,XmlWriteMode.WriteSchema);
					sw.Close();
				}
				Bill.Utils.Libs.do_ZipBillA(n,dst,1);
				File.Delete(n);
				return true;
			}
			catch(Exception ex)
			{
				string es = ex.Message;
				return false;
			}
		}
		/// <summary>
		/// Creates the connection on first use and reopens it when it is broken or closed. The
		/// connection string is assigned again before each Open because callers dispose this shared
		/// object after use.
		/// </summary>
		public OleDbConnection sysConn
		{
			get
			{
				if(_sysConn == null)
				{
					_sysConn = new OleDbConnection(_ConnectionString);
				}
				if(_sysConn != null)
				{
					if( _sysConn.State == ConnectionState.Broken)
					{	//已断开
						_sysConn.Close();
						_sysConn.ConnectionString = this._ConnectionString;
						_sysConn.Open();
					}
					else if( _sysConn.State == ConnectionState.Closed)
					{
						_sysConn.ConnectionString = this._ConnectionString;
						_sysConn.Open();
					}
				}
				return _sysConn;
			}
		}



		/// <summary>
		/// Setting this opens the user-file connection at once, so a bad path makes the setter
		/// throw.
		/// </summary>
		public string UserFile
		{
			set
			{
				_UserFile = value;
				OleDbConnection c= userConn;
			}
			get { return _UserFile;}
		}
		/// <summary>
		/// The string built from _UserFile is applied only when the connection is first created.
		/// </summary>
		private OleDbConnection userConn
		{
			get
			{
				string strConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + this._UserFile + ";";
				if(_userConn == null)
				{
					_userConn = new OleDbConnection(strConn);
				}
				if(_userConn != null)
				{
					if( _userConn.State == ConnectionState.Broken)
					{	//已断开
						_userConn.Close();
						_userConn.Open();
					}
					else if( _userConn.State == ConnectionState.Closed)
						_userConn.Open();
				}
				return _userConn;
			}
		}
		/// <summary>
		/// Returns 0 when the query fails or the value is not an int, such as DBNull or a missing
		/// row. Mode 1 is the only value that keeps the MB data in DoDistributeBillDoc.
		/// </summary>
		public int getPrjMethodMode(int prjid)
		{
			OleDbConnection sysConn = this.sysConn;
			string s = "select prjMethodMode from prjs where prjid=" + prjid.ToString();
			OleDbCommand cmd = new OleDbCommand(s,sysConn);
			int methodmode = 0;
			try
			{
				methodmode = (int )cmd.ExecuteScalar();
			}
			catch
			{
			}
			sysConn.Dispose();
			return methodmode;
		}
		public void ClearDZCL(int prjid)
		{
			bill.dataAccess.Tools.DAhelper d= new bill.dataAccess.Tools.DAhelper(this.sysConn,prjid);
			d.ClearDZCL();
		}
		/// <summary>
		/// Builds a comma-separated list of the project's bills with IsDistributed false, e.g.
		/// "3,7,12", or an empty string when there are none.
		/// </summary>
		private string GetBillIDSByUserID(int prjid,int userid)
		{
			OleDbConnection sysConn = this.sysConn;
			string sSql = string.Format("select BillDataID from prjBillData where prjid={0} and IsDistributed = false", prjid);
			OleDbDataAdapter da = new OleDbDataAdapter(sSql,sysConn);
			DataSet ds = new DataSet();
			da.Fill(ds,"BillDataIds");
			string s = "";
			foreach(DataRow dr in ds.Tables["BillDataIds"].Rows)
			{
				if(s!="")
					s += ",";
				s += dr["BillDataID"].ToString();
			}
			return s;
		}
		public DataSet GetBillDataList(int prjID,int userid)
		{
			DataSet ds = new DataSet();
			OleDbConnection sysConn = this.sysConn;

			string billDataIds = GetBillIDSByUserID( prjID, userid);
			// The -1 placeholder keeps the IN clause syntactically valid when no bill is pending.
			if(billDataIds == "")
				billDataIds = "-1";
			OleDbDataAdapter da = new OleDbDataAdapter("select prjid,BillDataID,Dtxmid,BillDataCode,BillDataName,BillDataSum,BillDataCreateDate,IsDistributed from prjBillData where prjid="+ prjID.ToString()
				+ " and billdataid in (" +billDataIds+")",sysConn );
			da.Fill(ds,"BillData");
			da.Dispose();
			sysConn.Dispose();
			return ds;
		}
		public DataSet GetDtxms(int prjid)
		{
			DataSet ds = new DataSet();
			OleDbConnection sysConn = this.sysConn;
			OleDbDataAdapter da = new OleDbDataAdapter(string.Format("select * from dtxm where prjid={0}",prjid),sysConn );
			da.Fill(ds,"Dtxm");
			da.Dispose();
			sysConn.Dispose();
			return ds;
		}

		/// <summary>
		/// Writes each PrjMethodRCJ row's current MethodRCJCode back with a parameterised update
		/// keyed on PrjMethodID and MethodRCJID. Errors on individual rows are ignored.
		/// </summary>
		private void UpdateMethodRcjCode()
		{
			DataSet ds = new DataSet();
			OleDbConnection sysConn = this.sysConn;
			OleDbDataAdapter da =new OleDbDataAdapter("select * from PrjMethodRCJ",sysConn);
			da.Fill(ds,"PrjMethodRCJ");
			foreach(DataRow dr in ds.Tables["PrjMethodRCJ"].Rows)
			{
					string newcode = dr["MethodRCJCode"].ToString();
					string updcode = "update PrjMethodRCJ set MethodRCJCode= ? where PrjMethodID= ? and MethodRCJID= ?";
					OleDbCommand cmd = new OleDbCommand(updcode,sysConn);
					cmd.Parameters.AddWithValue("MethodRCJCode", newcode);
					cmd.Parameters.AddWithValue("PrjMethodID", dr["PrjMethodID"]);
					cmd.Parameters.AddWithValue("MethodRCJID", dr["MethodRCJID"]);
					try
					{
						cmd.ExecuteScalar();
					}
					catch
					{
					}
			}
			da.Dispose();
			sysConn.Dispose();


		}



		/// <summary>
		/// An error while gathering inputs shows a message and rethrows. After that, the first bill
		/// that fails stops the run with false: bills already paged stay written, and
		/// prjDistributed is not set. Otherwise the result reflects only the prjs update.
		/// </summary>
		public bool Distribute(int prjid)
		{
			bool bResult = false;
			int methodmode = 0;
			DataSet ds = null;
			DataSet dsDtxm = null;
			try
			{
				methodmode =getPrjMethodMode(prjid);
				ClearDZCL(prjid);
				ds = GetBillDataList(prjid,-1);
				dsDtxm = GetDtxms(prjid);
			}
			catch(Exception ex)
			{
				bResult = false;
				MessageBox.Show("xxxx");
				throw ex;
			}
			try
			{
				bResult = true;
				
				foreach(DataRow dr in ds.Tables[0].Rows)
				{
					bResult = true;
					//因为在循环的过程中，可能会添加项目节点，这样ds就不能用于循环了
					//应该把单位工程编号取出来，
					int billdataid = (int)dr["BillDataID"];
					// Only the bill IDs are taken from ds; each bill is reread inside
					// DistributeBillData.
					bResult = bResult && DistributeBillData( prjid,  billdataid, 0,methodmode) ;
					if(bResult == false)
						return false;
				}

					OleDbConnection sysConn = this.sysConn;
					string s = string.Format("update prjs set prjDistributed= {0} where prjid={1}",true,prjid.ToString());
					OleDbCommand cmd = new OleDbCommand(s,sysConn);
					try
					{
						cmd.ExecuteScalar();
						bResult = true;
					}
					catch
					{
						bResult = false;
					}
					sysConn.Dispose();
					UpdateMethodRcjCode();
			}
			finally
			{
				ds.Dispose();
				dsDtxm.Dispose();
			}

			return bResult;
		}

		/// <summary>
		/// Returns false and touches no data.
		/// </summary>
		public static bool UnDistribute(int prjid)
		{
			return false;
		}

		/// <summary>
		/// The bill row is read and written through sysConn2, a separate connection built from the
		/// shared string, while RCJ updates use the shared connection. The method succeeds only
		/// when exactly one row matches and exactly one row is updated.
		/// </summary>
		public bool DistributeBillData( int  prjid,int BillDataID, int DistributeType,int methodmode)
		{
			OleDbConnection sysConn2 = new OleDbConnection(this.sysConn.ConnectionString);
			OleDbConnection sysConn1 = this.sysConn;
			bool bResult = true;
			try
			{
				string s = string.Format("select * from prjBillData where prjid={0} and BillDataID ={1} ",prjid,BillDataID);
				OleDbDataAdapter da = new OleDbDataAdapter(s,sysConn2);
				DataSet ds = new DataSet();
				da.Fill(ds,"BillDoc");
				DataTable tbl = ds.Tables[0];
				if(tbl.Rows.Count == 1)
				{
					string billdatacode;
					try
					{
						billdatacode = tbl.Rows[0]["BillDataCode"].ToString();
					}
					catch
					{
						billdatacode = "";
					}
					//处理其中一个单项工程
					//防止原来大宗材料清单按定额子目进行分析过，又产生新的bug 2012-8-17
					string doc = UnZipBillDataDoc(tbl.Rows[0]["BillDataDoc"].ToString());
					BillData bd = new BillData();
					bd.XmlData = doc;
					UpdatePrjRCJ(sysConn1,prjid,BillDataID,billdatacode,bd);

					if( DoDistributeBillDoc(  prjid, BillDataID, ref doc,billdatacode,DistributeType,methodmode))
					{
						s = ZipBillDataDoc(doc);
						// ZipBillDataDoc falls back to its input, so s is empty only for an empty
						// document, which is then left as stored.
						if(s != "")
							tbl.Rows[0]["BillDataDoc"] = s;
						doc = "";
						tbl.Rows[0]["IsDistributed"] = true;

					}
					else
						bResult  = false;
					OleDbCommandBuilder cmd = new OleDbCommandBuilder(da);
					int n = da.Update(ds,"BillDoc");
					// When paging failed, no column changed and Update returns 0, so the result
					// stays false.
					bResult = n==1;

				}	
				else
					bResult = false;
			}
			catch(System.Exception ex)
			{
				string o = ex.Message;
				bResult = false;
			}
			finally
			{
				sysConn2.Dispose();
				System.GC.Collect();
			}
			return bResult;
		}
		/// <summary>
		/// Falls back to the uncompressed text when the library returns an empty string.
		/// </summary>
		private string ZipBillDataDoc(string doc)
		{
			string d =  Bill.Utils.Libs.do_ZipStr(doc);
			if(d == "")
				d = doc;
			return d;
		}
		/// <summary>
		/// Returns the input unchanged when it cannot be decompressed, so plain XML passes through.
		/// </summary>
		private string UnZipBillDataDoc(string doc)
		{
			string d =  Bill.Utils.Libs.do_UnZipStr(doc);
			if(d == "")
				d = doc;
			return d;
		}

		/// <summary>
		/// Rewrites BillDoc as a paged document. An empty or already distributed document returns
		/// true and leaves BillDoc unchanged. Exceptions are written to the console and return
		/// false.
		/// </summary>
		private bool DoDistributeBillDoc(int prjid,int billdataid,ref string BillDoc,string BillDataCode,int DistributeType, int methodmode)
		{
			if(BillDoc == "")
				return true;
			try
			{
				BillData bd = new BillData();
				try
				{
					BillData newBillData = new BillData();
					try
					{
						newBillData.IsDistributed = true;
						//此时的BillData只用于导出数据用，不需要刷新树结构
						newBillData.bUpdateBillTable = false;
						bd.bUpdateBillTable = false; //不刷新树图界面，以提高工作效率
						newBillData.bUpdateHeadSum = false;//不刷新标段节点的合计项
						// The new bill starts with one page row of 30 lines, which the loop below
						// fills.
						newBillData.InitNewBill(30);

						bd.XmlData = BillDoc;
						if(bd.IsDistributed)
							return true;

						if(methodmode != 1)
							bd.ClearMB();

						bd.AcceptChanges();
						BillNode nd = null;

						// Type 0 builds BillNodeEx nodes at 20 characters per line, and any other
						// type builds BillNode nodes at 40; both use pages of 30.
						if(DistributeType == 0)
							nd = BuildBillTreeEx(bd,20,30);
						else
							nd = BuildBillTree(bd,40,30);

						ArrayList ar = new ArrayList();
						nd.GetMiniBlockList(ar);
						// 29 leaves one line of the 30-line page for the continuation pass and the
						// checks below.
						FitToPage(ar,29);

						DataRow drPageInfo = newBillData.PageTable.Rows[0];
						//ar列表中每一行都有level属性，表示层级，以此为依据来进行页码编写
						int nPageShowed = 0;
						int page = 1;

						BillNode nLevel1 = null;
						BillNode nLevel2 = null;
						int rowcount=0;
						
						int pagerow = 0;
						string strPageNum = BillDataCode;
						int totalSheetcount = 0;
						string strSheetPartName = "";

						for(int i=0;i<ar.Count;i++)
						{
							BillNode node = (BillNode)ar[i];
							if(node.bFilled)
							{
								continue;
							}
							//找1级节点
							BillNode temp;
							// Walks from the block up to the root. A new level-1 node restarts the
							// page count, and its 1-based position becomes the page prefix when
							// there is no bill code. A new level-2 node starts a new sheet, and
							// its name, without the continuation marker, becomes the part name.
							for (temp=node;temp!=null;temp=temp.parentNode)
							{
								if(temp.Level == 1)
								{
									if(BillDataCode == "")
									{
										strPageNum = (temp.parentNode.indexof(temp)+1).ToString();
									}
									if(nLevel1 ==null || (nLevel1 !=null && nLevel1!=temp) )
									{
										nLevel1 = temp;
										page = 1;
									}
								}
								if(temp.Level == 2)
								{
									if(nLevel2 ==null || (nLevel2 !=null && nLevel2.Row!=temp.Row) )
									{
										nLevel2 = temp;
										totalSheetcount ++;
										page = 1;
										drPageInfo["PagePartName"] = (strSheetPartName = temp.Row["BillName"].ToString()).Replace("(续)","");
									}
								}
							}

							// Footer is prefix.sheet/page; for code "A01" on the second sheet and
							// third page it reads "A01.2/3".
							drPageInfo["PageFooter"] = string.Format("{0}.{1}/{2}",strPageNum,totalSheetcount,page);

							nPageShowed = 0;
							// Starts the page with the block and the rows its parents add, then
							// adds following siblings while the running total stays within 29
							// rows.
							rowcount = node.TotalRowCount + node.ParentRowCount;
							nPageShowed = node.PutDataToPage(drPageInfo,nPageShowed,true);
							node.bFilled = true;

							BillNode parent = node.PartNode;
							node = node.GetNextSibling();
							if( node!=null)
								rowcount += node.TotalRowCount;

							while(rowcount <= 29
								&& node != null)
							{
								if(node.parentNode == parent)
								{
									nPageShowed =  node.PutDataToPage(drPageInfo,++nPageShowed,false);
									node.bFilled = true;
									parent = node.parentNode;
									node = node.GetNextSibling();
									if( node!=null)
										rowcount += node.TotalRowCount;
								}
								else
								{
									break;
								}
							}
							// Each block or run of siblings ends its page, and the next page row
							// inherits the bill name, code and part name.
							newBillData.NewPage();
							pagerow ++;
							page ++;
							drPageInfo = newBillData.PageTable.Rows[pagerow];
							drPageInfo["PageBillName"] = newBillData.BillFileName;
							drPageInfo["PageBillCode"] = strPageNum;
							drPageInfo["PagePartName"] = strSheetPartName;

						}

						//最后一页总为空白页，去掉
						int PageID = (int)drPageInfo["PageId"];
                        drPageInfo.Delete();
						//有时末页的PageHeader页头不是单位工程名称，导致一张的信息也被清理了2012-8-17
						foreach(DataRow dr1 in newBillData.BillTable.Rows)
						{
							if((int)dr1["PageId"] == PageID)
							{
								dr1.Delete();
							}
						}


						try
						{
							// RCJ price fixing uses the shared connection; failures are only
							// logged, and paging still succeeds.
							bill.dataAccess.FixRCJPriceHlp n = new bill.dataAccess.FixRCJPriceHlp(sysConn,prjid,billdataid,BillDataCode,newBillData);
							n.Execute();
						}
						catch
						{
							Debug.Write("更新大宗材料时出错");
						}



						newBillData.IsDistributed = true;
						newBillData.bUpdateBillTable = true;
						BillDoc = newBillData.XmlData;
						newBillData.Clear();
						bd.Clear();
						nd.Dispose();
					}
					finally
					{
						if (newBillData != null) newBillData.Dispose();
					}
				}
				finally
				{
					if (bd != null) bd.Dispose();
				}
				return true;
			}
			catch(Exception ex)
			{
				Console.Write(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Builds a tree where ht maps each heading level to the last node seen at that level, with
		/// the root at 0. A row whose Units value is a heading is attached under the nearest
		/// shallower heading found by FindHeadNode, and deeper levels are cleared. Other rows go
		/// under the latest heading. For example, headings at levels 1 and 2 followed by a plain
		/// row make that row a child of the level-2 node; a later level-1 heading attaches to the
		/// root.
		/// </summary>
		BillNode BuildBillTreeEx(BillData bd ,int charCount,int pageSize)
		{
			BillNodeEx rootnd = new BillNodeEx(null,charCount,pageSize);

			Hashtable ht = new Hashtable();
			ht.Add(0,rootnd); //头暂存器,0级头为根,已找到的上级头,搜索头时优先搜索最近的上级头

			BillNodeEx curnode = rootnd;
			foreach(DataRow dr in bd.BillTable.Rows)
			{
				BillNodeEx node = new BillNodeEx(dr,charCount,pageSize);
				int indexofhead = bd.GetHeadIdx(dr["Units"].ToString())+1;
				if(indexofhead != 0)
				{
					BillNodeEx nhead =(BillNodeEx) FindHeadNode(indexofhead,ht);
					if(nhead !=null)
					{
						nhead.AddSubNode(node);
						curnode = node;
						ht[indexofhead]=node;
						//清除低级头
						for(int j=indexofhead + 1;j<ht.Count;j++)
							ht[j]=null;
						
					}
				}
				else if(curnode!=null)
					curnode.AddSubNode(node);
			}
			ht.Clear();
			return rootnd;
		}
		/// <summary>
		/// Same construction as BuildBillTreeEx, but it creates plain BillNode objects.
		/// </summary>
		BillNode BuildBillTree(BillData bd ,int charCount,int pageSize)
		{
			BillNode rootnd = new BillNode(null,charCount,pageSize);

			Hashtable ht = new Hashtable();
			ht.Add(0,rootnd); //头暂存器,0级头为根,已找到的上级头,搜索头时优先搜索最近的上级头

			BillNode curnode = rootnd;
			foreach(DataRow dr in bd.BillTable.Rows)
			{
				BillNode node = new BillNode(dr,charCount,pageSize);
				int indexofhead = bd.GetHeadIdx(dr["Units"].ToString())+1;
				if(indexofhead != 0)
				{
					BillNode nhead =FindHeadNode(indexofhead,ht);
					if(nhead !=null)
					{
						nhead.AddSubNode(node);
						curnode = node;
						ht[indexofhead]=node;
						//清除低级头
						for(int j=indexofhead + 1;j<ht.Count;j++)
							ht[j]=null;
						
					}
				}
				else if(curnode!=null)
					curnode.AddSubNode(node);
			}
			ht.Clear();
			return rootnd;
		}

		/// <summary>
		/// Splits each block whose rows overflow pageSize into the block and a continuation node
		/// placed after it. A block that repeats the previous split's row counts its own header as
		/// 1 line and its parents as Level-1 lines.
		/// </summary>
		public void  FitToPage(ArrayList ar,int pageSize)
		{
			BillNode node = null;
			BillNode lastNode = null;
			BillNode lastNode2 = null;
			//整理不对齐的情形,如果有直接退回空白重算

			int normalClearLoop = 0;
			for(int i=0;i<ar.Count;i++)
			{
				node = (BillNode)ar[i];
				if(node.parentNode == null)
				{
					continue;
				}
				int indexofnode = node.parentNode.indexof(node);
				int childrowcount = node.RowCount;
				if(lastNode !=null && lastNode.Row == node.Row)
					childrowcount = 1;
				int parentRowCount = node.ParentRowCount;
				if(lastNode!=null && lastNode.Row ==node.Row)
					parentRowCount = node.Level - 1;

				if((node.TotalRowCount - node.RowCount + childrowcount + parentRowCount)> pageSize) //持续增大的时候需要分页
				{
					//超出页
					lastNode2 = lastNode;
					lastNode = node;
					int start = 0;
					int ncount  = childrowcount + parentRowCount;
					// Finds the first child that overflows. With pageSize 29, childrowcount 2,
					// parentRowCount 3 and children of 10, 10 and 10 rows, the count runs 5, 15,
					// 25, 35, so start becomes 2.
					for( int j = 0;j<node.Count;j++)
					{
						ncount += node[j].TotalRowCount;
						if( ncount > pageSize)
						{
							start = j;
							break;
						}
					}
					//没有一项能放下前要进行节点压缩
					if(start == 0 && (childrowcount + parentRowCount) != pageSize)
					{
						node.CompactInfo();
						if(node.TotalRowCount + parentRowCount <=pageSize)
						{
							continue;
						}
						node.TrimInfo(pageSize - parentRowCount);
						if(node.TotalRowCount + parentRowCount >pageSize)
							node.parentNode.TrimInfo(node.TotalRowCount + parentRowCount - pageSize);
						normalClearLoop ++;
						if(normalClearLoop < 10)
						{
							lastNode = lastNode2;
							i--;
							continue;
						}

					}
					// The continuation node holds the first line of the row with the continuation
					// marker and receives children from start onward. It is inserted into ar right
					// after the block, so it is checked on the next pass.
					BillNode nd = new BillNode(node.Row,node.charCount,node.pageSize);
					nd.TrimInfo(1);
					if(nd.Lines.Count>0)
						nd.Lines[0] = nd.Lines[0]+"(续)";
					node.parentNode.InsertSubNode(indexofnode + 1,nd);
					node.MoveSubNodes(nd,start,node.Count - start);
					ar.Insert(i+1,nd);
				}
			}
		}
		/// <summary>
		/// Searches ht from level headid-1 down to 0 and returns the first non-null entry, e.g.
		/// headid 3 with ht[2] empty gives ht[1]; it returns null if nothing is found.
		/// </summary>
		BillNode FindHeadNode(int headid ,Hashtable ht)
		{
			BillNode nd = null;
			int cur = headid-1;
			while(nd == null)
			{
				if(ht[cur]!=null)
					nd =(BillNode) ht[cur];
				else
					cur --;
				if(cur < 0) 
				{
					break;
				}
			}
			return nd;
		}
		#endregion
	}
}
