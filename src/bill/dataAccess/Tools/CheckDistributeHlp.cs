/*
 * Checks that the automatic formwork was generated for bill documents: a document passes when its
 * number of bill rows with BillAttrib '模' equals the number of prjMethod rows with its
 * BillDataCode, bValueMX true and Attrib '自动模板'. Each failing document adds one line to msg and
 * makes the result false. One overload checks a single document, the other every document of the
 * project.
 */
using System.Data.OleDb;
using System.Data;
using Bill.Common.Data;
using Bill.Common;

namespace bill.dataAccess.Tools
{
    public class CheckDistributeHlp
    {
        private OleDbConnection m_conn;
        private int m_prjid;

        public CheckDistributeHlp(OleDbConnection conn, int prjid)
        {
            m_conn = conn;
            m_prjid = prjid;
        }

        /// <summary>
        /// 这里只检查混凝土和钢筋混凝土专业
        /// </summary>
        public bool Execute(int BillDataID, out string msg)
        {
            bool bRight = true;
            DAhelper dh = new DAhelper(m_conn, m_prjid);
            msg = "";
            DataTable dtx = dh.GetBillData(BillDataID);
            {
                using (BillData bd = new BillData())
                {
                    DataRow dr = dtx.Rows[0];
                    bd.DisconnectRules();
                    string billdoc = dr["BillDataDoc"].ToString();
                    bd.LoadFromZipString(billdoc);

                    //检查模板是否提取完成
                    string tag = string.Format("{0}='{1}'", "BillAttrib", "模");
                    int billCount = ConvertType.Convert2Int(bd.BillTable.Compute("count(billid)", tag));
                    string billdatacode = dr["BillDataCode"].ToString();
                    string sql = "select count(*) from prjmethod where prjid={0} and billcode=? and bvaluemx=true and {1}='{2}'";
                    sql = string.Format(sql, m_prjid, "Attrib", "自动模板");
                    int methodNum = ConvertType.Convert2Int(dh.ExecuteScalar(sql, billdatacode));
                    if (methodNum != billCount)//没有提取模板
                    {
                        string billname = dr["BillDataName"].ToString();
                        if (msg != "")
                            msg += "\r\n";
                        int dtxid = (int)dr["DtxmID"];
                        // A nonzero DtxmID puts the name from GetDtxmName in front of the message.
                        string main = (dtxid == 0) ? "" : "单体:" + dh.GetDtxmName(dtxid);
                        msg += string.Format("{1}分部分项清单:\"{0}\"\t没有提取混凝土模板", billname, main);
                        bRight = false;
                    }
                }
            }
            return bRight;
        }

        /// <summary>
        /// Returns false with an empty msg when the project row is missing, and true without
        /// checking when PrjMethodMode is not 0.
        /// </summary>
        public bool Execute(out string msg)
        {
            msg = "";
            bool bRight = true;
            DAhelper dh = new DAhelper(m_conn, m_prjid);
            DataTable dtx = dh.GetPrjInfo();
            if (dtx.Rows.Count == 0)
                return false;

            int mode = ConvertType.Convert2Int(dtx.Rows[0]["PrjMethodMode"]);
            if (mode != 0)
                return true;//如果做法组织方式不是按分部分项自动组织则返回

            using (BillData bd = new BillData())
            {
                // One BillData is reused; each document is loaded into it in turn.
                foreach (DataRow dr in dh.GetBillData().Rows)
                {
                    string billdoc = dr["BillDataDoc"].ToString();
                    bd.LoadFromZipString(billdoc);

                    //检查模板是否提取完成
                    string tag = string.Format("{0}='{1}'", "BillAttrib", "模");
                    int billCount = ConvertType.Convert2Int(bd.BillTable.Compute("count(billid)", tag));
                    // Documents without formwork rows are skipped, even when automatic method rows
                    // with their code exist.
                    if (billCount == 0)
                        continue;//如果此表没有一条清单则继续用下一张表

                    string billdatacode = dr["BillDataCode"].ToString();
                    string sql = "select count(*) from prjmethod where prjid={0} and billcode=? and bvaluemx=true and {1}='{2}'";
                    sql = string.Format(sql, m_prjid, "Attrib", "自动模板");
                    int methodNum = ConvertType.Convert2Int(dh.ExecuteScalar(sql, billdatacode));
                    if (methodNum != billCount)//没有提取模板
                    {
                        string billname = dr["BillDataName"].ToString();
                        if (msg != "")
                            msg += "\r\n";
                        msg += string.Format("分部分项清单:\"{0}\"\t没有提取混凝土模板", billname);
                        bRight = false;
                    }
                }
            }

            return bRight;
        }
    }
}
