/*
 * Runs the OLE DB queries of one project over a shared connection. Queries with values use '?'
 * placeholders filled by position from the args array; reads return DataTables or DataSets, and
 * writes go through commands or a data adapter with a command builder. GetMaxID supplies a table's
 * next key by reading its current maximum, which reserves nothing.
 */
using System;
using System.Data.OleDb;
using System.Data;
using Bill.Common;
using Bill.Common.Data;

namespace bill.dataAccess.Tools
{
    public class DAhelper
    {
        private OleDbConnection m_conn;
        private int m_prjid;

        public DAhelper(OleDbConnection conn, int prjid)
        {
            m_conn = conn;
            m_prjid = prjid;
        }

        private DataSet GetDataSet(string sql)
        {
            using (OleDbDataAdapter adp = new OleDbDataAdapter(sql, m_conn))
            {
                DataSet ds = new DataSet();
                adp.Fill(ds);
                adp.Dispose();
                return ds;
            }
        }

        /// <summary>
        /// The command builder derives insert, update and delete commands from the single-table
        /// select and only has to exist for Update to use them. Update and delete need the table's
        /// primary key in the select; inserts don't.
        /// </summary>
        public void UpdateDataSet(string sql, DataSet ds)
        {
            using (OleDbDataAdapter oda = new OleDbDataAdapter(sql, m_conn))
            {
                OleDbCommandBuilder ocb = new OleDbCommandBuilder(oda);
                oda.Update(ds);
                oda.Dispose();
            }
        }

        /// <summary>
        /// Writes the added, changed and deleted rows of dt, as UpdateDataSet does for a DataSet.
        /// </summary>
        public void UpdateDataTable(string sql, DataTable dt)
        {
            using (OleDbDataAdapter oda = new OleDbDataAdapter(sql, m_conn))
            {
                OleDbCommandBuilder ocb = new OleDbCommandBuilder(oda);
                oda.Update(dt);
            }
        }

        private DataTable GetDataTable(string sql)
        {
            using (OleDbDataAdapter adp = new OleDbDataAdapter(sql, m_conn))
            {
                using (DataSet ds = new DataSet())
                {
                    adp.Fill(ds);
                    // A copy is returned because the DataSet holding the original is disposed when
                    // the using block ends.
                    DataTable dt = ds.Tables[0].Copy();
                    adp.Dispose();
                    return dt;
                }
            }
        }

        /// <summary>
        /// OLE DB binds parameters by position, not name, so args must follow the order of the '?'
        /// marks; a null arg is sent as DBNull.
        /// </summary>
        private OleDbCommand CreateCommand(string sql, object[] args)
        {
            OleDbCommand cmd = new OleDbCommand(sql, m_conn);
            if (args != null)
            {
                foreach (object arg in args)
                    cmd.Parameters.AddWithValue("?", arg ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>
        /// Unlike Fill, ExecuteScalar and ExecuteNonQuery don't open the connection, so it must
        /// already be open.
        /// </summary>
        public object ExecuteScalar(string sql)
        {
            using (OleDbCommand cmd = new OleDbCommand(sql, m_conn))
            {
                return cmd.ExecuteScalar();
            }
        }

        public object ExecuteScalar(string sql, params object[] args)
        {
            using (OleDbCommand cmd = CreateCommand(sql, args))
            {
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Fill opens a closed connection and closes it again; the returned table belongs to a
        /// DataSet that is not disposed.
        /// </summary>
        public DataTable ExecuteDataTable(string sql)
        {
            DataSet ds = new DataSet();
            OleDbDataAdapter ada = new OleDbDataAdapter(sql, m_conn);
            ada.Fill(ds);
            ada.Dispose();
            return ds.Tables[0];
        }

        public DataTable ExecuteDataTable(string sql, params object[] args)
        {
            DataSet ds = new DataSet();
            using (OleDbDataAdapter ada = new OleDbDataAdapter(CreateCommand(sql, args)))
            {
                ada.Fill(ds);
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Returns the affected row count, boxed.
        /// </summary>
        public object ExecuteSQL(string sql)
        {
            using (OleDbCommand cmd = new OleDbCommand(sql, m_conn))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public object ExecuteSQL(string sql, params object[] args)
        {
            using (OleDbCommand cmd = CreateCommand(sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public DataTable GetBillData()
        {
            return GetDataTable("select * from prjBillData where prjid = " + m_prjid);
        }

        public DataTable GetBillData(int BillDataID)
        {
            return GetDataTable(string.Format("select * from prjBillData where prjid = {0} and BillDataID={1}", m_prjid, BillDataID));
        }

        public DataTable GetDtxm()
        {
            return GetDataTable("select * from Dtxm where prjid = " + m_prjid);
        }

        public string GetDtxmName(int dtxmid)
        {
            return ExecuteScalar(string.Format("select DtxmName from dtxm where prjid={0} and dtxmid={1}", m_prjid, dtxmid)).ToString();
        }

        public DataTable GetPrjInfo()
        {
            return GetDataTable("select * from prjs where prjid = " + m_prjid);
        }

        //清空我所承担的专业
        public void ClearDZCL()
        {
            string sql = string.Format("delete from prjMajorRCJ where prjid={0}", m_prjid);
            ExecuteSQL(sql);

            sql = string.Format("delete from prjRCJPrice where prjid={0}", m_prjid);
            ExecuteSQL(sql);
        }

        /// <summary>
        /// A non-empty RowNum gets a dot, so '2' matches '2.1' and '2.15' but not '20'; an empty
        /// one matches every row at the level. Rows come in prjMethodid order in a table named
        /// PrjMethod.
        /// </summary>
        public DataSet GetPrjMethodByID(int prjid, int level, string RowNum)
        {
            DataSet ds = new DataSet();
            if (RowNum != "")
                RowNum += ".";
            string strSelCmd = string.Format("select * from prjMethod where prjid={0}  and Levels={1} and RowNum like ? order by prjMethodid", prjid, level);
            OleDbDataAdapter da = new OleDbDataAdapter(strSelCmd, m_conn);
            da.SelectCommand.Parameters.AddWithValue("?", RowNum + "%");
            da.Fill(ds, "PrjMethod");
            da.Dispose();
            return ds;
        }

        /// <summary>
        /// Returns the column maximum plus 1, or 1 when the table is empty or the maximum is null;
        /// e.g. max 41 gives 42. Nothing is reserved, so two calls without an insert between return
        /// the same value. Uses conn, not the helper's own connection.
        /// </summary>
        public int GetMaxID(OleDbConnection conn, string tableName, string fieldName)
        {
            OleDbDataAdapter daMaxID;
            string oleSql;
            DataSet dsMaxID = new DataSet();

            oleSql = "select max(" + fieldName + ") as MaxID from " + tableName;

            daMaxID = new OleDbDataAdapter(oleSql, conn);
            daMaxID.Fill(dsMaxID, "MaxID");
            int retvalue;
            if ((dsMaxID.Tables["MaxID"].DefaultView.Count != 0) && !(dsMaxID.Tables["MaxID"].Rows[0]["MaxID"] is DBNull))
                retvalue = 1 + System.Convert.ToInt32(dsMaxID.Tables["MaxID"].Rows[0]["MaxID"].ToString());
            else
                retvalue = 1;
            daMaxID.Dispose();
            return retvalue;
        }

        /// <summary>
        /// Scans the level-1 rows in prjMethodid order and returns the RowNum of the first whose
        /// Attrib text equals dtxmid, or an empty string when none does.
        /// </summary>
        public string GetDtxmMethodRowNum(int prjid, int dtxmid)
        {
            string rownum = "";

            DataSet ds = GetPrjMethodByID(prjid, 1, "");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (dr["Attrib"].ToString() == dtxmid.ToString())
                {
                    rownum = dr["RowNum"].ToString();
                    break;
                }
            }
            ds.Dispose();
            return rownum;
        }
    }
}
