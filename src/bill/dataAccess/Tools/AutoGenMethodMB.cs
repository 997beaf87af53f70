/*
 * Builds the automatic formwork entries of a project's method tree (table prjMethod) from its bill
 * documents. Execute() deletes every row marked '自动模板', then for each prjBillData row unzips the
 * bill document and passes its rows with BillAttrib '模' to AddBillDataMB. GetInsertID finds or
 * creates the node named '砼及现浇砼模板及支架' below the concrete node and makes sure its four sort
 * children .1 to .4 exist; the bill rows are then saved two levels below that node. All work goes
 * through one DAhelper sharing the given connection, and new ids come from GetMaxID, which reads
 * the current table maximum, so each id is read after the previous insert or, for a batch, counted
 * on from one read.
 */
using System;
using System.Data.OleDb;
using Bill.Common;
using System.Data;
using Bill.Common.Data;

namespace bill.dataAccess.Tools
{
    public class AutoGenMethodMB
    {
        /// <summary>
        /// Shared with dh; Execute() disposes it at the end, so after that neither this instance
        /// nor the caller can query through it.
        /// </summary>
        private OleDbConnection m_conn;
        private int m_prjid;
        private DAhelper dh = null;

        public AutoGenMethodMB(OleDbConnection conn, int prjid)
        {
            m_conn = conn;
            m_prjid = prjid;
            dh = new DAhelper(m_conn, m_prjid);
        }

        #region 插入位置处理
        /// <summary>
        /// Returns in RowNum and levels the position of the formwork node, anchored on the first
        /// row whose dtxmid matches when dtxmid is nonzero, else on the first row with this
        /// BillCode in RowNum order. Returns false only when that first lookup finds nothing;
        /// otherwise the node and its four sort children exist afterwards, found or inserted here.
        /// </summary>
        private bool GetInsertID(int dtxmid, string BillCode, out string RowNum, out int levels)
        {
            levels = 0;
            RowNum = "";
            string sql = "";
            DataTable dtx = null;
            if (dtxmid != 0)//单体工程下插入
            {
                sql = string.Format("select rownum,levels from prjMethod where prjid={0} and dtxmid={1}", m_prjid, dtxmid);//找到当前的单体工程的混凝土及钢筋混凝土节点
                dtx = dh.ExecuteDataTable(sql);
            }
            else//整个工程下插入
            {
                sql = string.Format("select rownum,levels from prjMethod where prjid={0} and BillCode=? order by rownum", m_prjid);
                dtx = dh.ExecuteDataTable(sql, BillCode);
            }

            if (dtx.Rows.Count <= 0)
                return false;//说明没有混凝土节点

            DataRow dr = dtx.Rows[0];
            string rowNumTmp = dr["RowNum"].ToString();
            // Unboxing cast: Levels must hold a non-null Int32 or this throws.
            int levelsTmp = (int)dr["Levels"];
            // The dot makes the LIKE prefix match only descendants, e.g. '3' becomes '3.' and
            // matches '3.1' but not '31'; an empty RowNum keeps the prefix empty and matches every
            // row.
            if (rowNumTmp != "")
                rowNumTmp += ".";

            // The ++ limits the search to direct children, since the LIKE prefix alone also
            // matches deeper rows; levelsTmp stays incremented for the else branch.
            sql = string.Format("select rownum,levels from prjMethod where prjid={0} and RowNum like ? and levels={1} and Name='砼及现浇砼模板及支架'", m_prjid, ++levelsTmp);
            dtx = dh.ExecuteDataTable(sql, rowNumTmp + "%");

            if (dtx.Rows.Count > 0)
            {
                dr = dtx.Rows[0];
                RowNum = dr["RowNum"].ToString();
                levels = (int)dr["Levels"];

                // An existing node may lack some sort children; each call inserts only a missing
                // one, at the row number given here, and leaves existing ones as they are.
                UpdateSortMB(BillCode, RowNum, levels, "基础", RowNum + ".1");
                UpdateSortMB(BillCode, RowNum, levels, "柱、梁、板", RowNum + ".2");
                UpdateSortMB(BillCode, RowNum, levels, "墙板", RowNum + ".3");
                UpdateSortMB(BillCode, RowNum, levels, "其他", RowNum + ".4");

                return true;
            }
            else
            {
                // Read before the insert below, which takes this id.
                int maxID = dh.GetMaxID(m_conn, "prjMethod", "prjMethodID");

                sql = string.Format("select count(*) from prjMethod where prjid={0} and RowNum like ? and levels={1}", m_prjid, levelsTmp);
                // If the count query throws, count stays -1, becomes 0 after the increment and is
                // then turned into 1.
                int count = -1;
                try
                {
                    count = ConvertType.Convert2Int(dh.ExecuteScalar(sql, rowNumTmp + "%"));
                }
                catch { }
                // Next child position: e.g. prefix '2.' with three children at this level gives
                // count 4 and RowNum '2.4'.
                count++;
                if (count == 0)
                    count = 1;
                RowNum = rowNumTmp + count;
                levels = levelsTmp;

                // The new node gets Attrib '模板' and no BillCode, unlike its sort children.
                sql = string.Format("insert into prjMethod(prjid,prjMethodID,RowNum,Name,levels,Attrib) values({0},{1},?,'{2}',{3},'模板')", m_prjid, maxID, "砼及现浇砼模板及支架", levels);
                dh.ExecuteSQL(sql, RowNum);

                //将基础 柱、梁、板 墙板 其他 节点插入
                AddSortMB(BillCode, RowNum, levels);

                return true;
            }
        }

        /// <summary>
        /// Looks for a child called name one level below RowNum; only when none exists inserts one
        /// at NewRowNum with Attrib '值' and the given BillCode. An existing child is not
        /// renumbered.
        /// </summary>
        private void UpdateSortMB(string BillCode, string RowNum, int levels, string name, string NewRowNum)
        {
            string sql = "select rownum,levels from prjMethod where prjid={0} and RowNum like ? and levels={1} and Name='{2}'";
            sql = string.Format(sql, m_prjid, levels + 1, name);
            DataTable dtx = dh.ExecuteDataTable(sql, RowNum + ".%");
            if (dtx.Rows.Count == 0)
            {
                // Read only when an insert follows.
                int maxid = dh.GetMaxID(m_conn, "prjMethod", "prjMethodID");

                sql = "insert into prjMethod(prjid,prjMethodID,RowNum,Name,levels,Attrib,BillCode) values({0},{1},?,'{2}',{3},'值',?)";
                sql = string.Format(sql, m_prjid, maxid, name, levels + 1);
                dh.ExecuteSQL(sql, NewRowNum, BillCode);
            }
        }

        /// <summary>
        /// Inserts the four sort children .1 to .4 one level below RowNum without checking for
        /// existing ones, so it is called only right after their parent was created.
        /// </summary>
        private void AddSortMB(string BillCode, string RowNum, int levels)
        {
            int maxid = dh.GetMaxID(m_conn, "prjMethod", "prjMethodID");

            string sql = "insert into prjMethod(prjid,prjMethodID,RowNum,Name,levels,Attrib,BillCode) values({0},{1},?,'{2}',{3},'值',?)";
            sql = string.Format(sql, m_prjid, maxid, "基础", levels + 1);
            dh.ExecuteSQL(sql, RowNum + ".1", BillCode);

            // Read again after each insert because GetMaxID returns the current maximum plus 1;
            // reusing the first value would give all four rows the same prjMethodID.
            maxid = dh.GetMaxID(m_conn, "prjMethod", "prjMethodID");

            sql = "insert into prjMethod(prjid,prjMethodID,RowNum,Name,levels,Attrib,BillCode) values({0},{1},?,'{2}',{3},'值',?)";
            sql = string.Format(sql, m_prjid, maxid, "柱、梁、板", levels + 1);
            dh.ExecuteSQL(sql, RowNum + ".2", BillCode);

            maxid = dh.GetMaxID(m_conn, "prjMethod", "prjMethodID");

            sql = "insert into prjMethod(prjid,prjMethodID,RowNum,Name,levels,Attrib,BillCode) values({0},{1},?,'{2}',{3},'值',?)";
            sql = string.Format(sql, m_prjid, maxid, "墙板", levels + 1);
            dh.ExecuteSQL(sql, RowNum + ".3", BillCode);

            maxid = dh.GetMaxID(m_conn, "prjMethod", "prjMethodID");

            sql = "insert into prjMethod(prjid,prjMethodID,RowNum,Name,levels,Attrib,BillCode) values({0},{1},?,'{2}',{3},'值',?)";
            sql = string.Format(sql, m_prjid, maxid, "其他", levels + 1);
            dh.ExecuteSQL(sql, RowNum + ".4", BillCode);
        }

        private void ClearSortMB(string RowNum)
        {
            string sql = "delete from prjmethod where prjid={0} and (Name='基础' or Name='柱、梁、板' or Name='墙板' or Name='其他')";
            sql = string.Format(sql, m_prjid);
            dh.ExecuteSQL(sql);
        }
        #endregion

        private void ClearAutoMB(string rownum)
        {
            // Deletes rows marked '自动模板'; an empty rownum deletes them for the whole project,
            // otherwise only those whose RowNum starts with rownum.
            string sql = string.Format("delete from prjmethod where prjid={0}  and {1}='{2}'", m_prjid, "Attrib", "自动模板");
            object[] args = new object[0];
            // rownum must not be null, since Equals is called on it.
            if (!rownum.Equals(""))
            {
                sql += string.Format(" and {0} like ?", "RowNum");
                args = new object[] { rownum + "%" };
            }
            dh.ExecuteSQL(sql, args);
        }

        /// <summary>
        /// Writes the formwork bill rows of one document as method rows under the node found by
        /// GetInsertID. Rows are taken in PageId, OrderCode, BillId order, the order in which they
        /// receive row numbers.
        /// </summary>
        private void AddBillDataMB(int dtxmid, string billCode, BillData bd)
        {
            string billAttrib = string.Format("{0}='{1}'", "BillAttrib", "模");
            string nodeSort = string.Format("{0},{1},{2}", "PageId", "OrderCode", "BillId");

            DataRow[] rows = bd.BillTable.Select(billAttrib, nodeSort);
            if (rows != null && rows.Length > 0)
            {
                string RowNum = "";
                int levels = 0;

                // When no anchor node exists the document is skipped and nothing is written.
                if (!GetInsertID(dtxmid, billCode, out RowNum, out levels))
                    return; //没有混凝土及钢筋混凝土条目

                // From the formwork node's level to its sort children's level and one more, the
                // level of the rows written here, e.g. 2 becomes 4.
                levels++;//模板节点所在的层
                levels++;

                // Loads the rows already at that level below RowNum; new rows go into this same
                // table so one adapter update writes them.
                DataSet ds = dh.GetPrjMethodByID(m_prjid, levels, RowNum);
                DataTable dt = ds.Tables[0];
                // One counter per sort child .1 to .4; each is passed by reference first to
                // RefreshMBRowNum with dt and then to GetRowNum on every loop pass, so each call
                // sees what the previous one left.
                int count = 1;
                BillData.RefreshMBRowNum(dt, RowNum + ".1", ref count);
                int count2 = 1;
                BillData.RefreshMBRowNum(dt, RowNum + ".2", ref count2);
                int count3 = 1;
                BillData.RefreshMBRowNum(dt, RowNum + ".3", ref count3);
                int count4 = 1;
                BillData.RefreshMBRowNum(dt, RowNum + ".4", ref count4);

                string orownum = "";

                // One id read, then incremented locally: nothing is inserted until the single
                // update after the loop, so consecutive ids follow the maximum, e.g. max 41 gives
                // 42, 43 and so on.
                int maxmethodid = dh.GetMaxID(m_conn, "PrjMethod", "PrjMethodID");
                foreach (DataRow row in rows)
                {
                    orownum = BillData.GetRowNum(row["Code"].ToString(), RowNum, ref count, ref count2, ref count3, ref count4);

                    DataRow methodNewRow = dt.NewRow();
                    methodNewRow["PrjID"] = m_prjid;
                    methodNewRow["BillCode"] = billCode;
                    methodNewRow["PrjMethodID"] = maxmethodid++;
                    methodNewRow["Code"] = row["Code"];
                    methodNewRow["Name"] = row["BillName"];
                    methodNewRow["Amount"] = row["Amount"];
                    methodNewRow["Units"] = row["Units"];
                    methodNewRow["Levels"] = levels;
                    methodNewRow["RowNum"] = orownum;
                    methodNewRow["Attrib"] = "自动模板";
                    methodNewRow["bValueMX"] = true;

                    dt.Rows.Add(methodNewRow);
                }
                // The select returns no rows and only gives the command builder the prjmethod
                // table; the adapter writes every added or changed row of dt.
                dh.UpdateDataTable("select * from prjmethod where 0=1", dt);
                ds.Dispose();
            }
        }

        /// <summary>
        /// Like the other overload, but takes prefix and levels directly as the insert position
        /// instead of calling GetInsertID, and first clears automatic rows below prefix. With no
        /// formwork rows in the document nothing is done, not even the clear.
        /// </summary>
        private void AddBillDataMB(string prefix, int levels, string billCode, BillData bd)
        {
            string billAttrib = string.Format("{0}='{1}'", "BillAttrib", "模");
            string nodeSort = string.Format("{0},{1},{2}", "PageId", "OrderCode", "BillId");

            DataRow[] rows = bd.BillTable.Select(billAttrib, nodeSort);
            if (rows != null && rows.Length > 0)
            {
                ClearAutoMB(prefix);

                DataSet ds = dh.GetPrjMethodByID(m_prjid, levels, prefix);
                DataTable dt = ds.Tables[0];
                int count = 1;
                BillData.RefreshMBRowNum(dt, prefix + ".1", ref count);
                int count2 = 1;
                BillData.RefreshMBRowNum(dt, prefix + ".2", ref count2);
                int count3 = 1;
                BillData.RefreshMBRowNum(dt, prefix + ".3", ref count3);
                int count4 = 1;
                BillData.RefreshMBRowNum(dt, prefix + ".4", ref count4);

                string orownum = "";

                int maxmethodid = dh.GetMaxID(m_conn, "PrjMethod", "PrjMethodID");
                foreach (DataRow row in rows)
                {
                    orownum = BillData.GetRowNum(row["Code"].ToString(), prefix, ref count, ref count2, ref count3, ref count4);

                    DataRow methodNewRow = dt.NewRow();
                    methodNewRow["PrjID"] = m_prjid;
                    methodNewRow["BillCode"] = billCode;
                    methodNewRow["PrjMethodID"] = maxmethodid++;
                    methodNewRow["Code"] = row["Code"];
                    methodNewRow["Name"] = row["BillName"];
                    methodNewRow["Amount"] = row["Amount"];
                    methodNewRow["Units"] = row["Units"];
                    methodNewRow["Levels"] = levels;
                    methodNewRow["RowNum"] = orownum;
                    methodNewRow["Attrib"] = "自动模板";
                    methodNewRow["bValueMX"] = true;

                    dt.Rows.Add(methodNewRow);
                }
                dh.UpdateDataTable("select * from prjmethod where 0=1", dt);
                ds.Dispose();
            }
        }

        /// <summary>
        /// Rebuilds all automatic formwork rows of the project. Returns true unless an exception
        /// escapes, as bRight is never set to false.
        /// </summary>
        public bool Execute()
        {
            GC.Collect();
            bool bRight = true;

            //先清空自动模板
            ClearAutoMB("");

            // Runs before any bill document is read, so the rows added below see the catalog as
            // FixAll leaves it.
            FixMethodCatalogCmd cmd = new FixMethodCatalogCmd(m_conn, m_prjid);
            cmd.FixAll(m_prjid);

            DataTable dtx = dh.GetBillData();
            foreach (DataRow dr in dtx.Rows)
            {
                using (BillData bd = new BillData())
                {
                    bd.DisconnectRules();
                    bd.bUpdateBillTable = false;
                    bd.bUpdateHeadSum = false;

                    string billdoc = dr["BillDataDoc"].ToString();
                    bd.LoadFromZipString(billdoc);

                    // DtxmID is unboxed to int, so a null value throws; 0 makes GetInsertID anchor
                    // on BillDataCode instead.
                    AddBillDataMB((int)dr["DtxmID"], dr["BillDataCode"].ToString(), bd);
                }
            }
            dtx.Dispose();
            // Disposes the connection handed to the constructor.
            m_conn.Dispose();
            GC.Collect();
            return bRight;
        }

        /// <summary>
        /// Rebuilds one bill document under a given prefix. The connection stays open.
        /// </summary>
        public bool Execute(string prefix, int levels, string billdoc, string billcode)
        {
            BillData bd = new BillData();
            bd.DisconnectRules();
            bd.bUpdateBillTable = false;
            bd.bUpdateHeadSum = false;
            bd.LoadFromZipString(billdoc);
            // Unlike Execute(), leaves automatic rows outside prefix and the method catalog
            // untouched.
            AddBillDataMB(prefix, levels, billcode, bd);
            bd.Dispose();

            return true;
        }
    }
}
