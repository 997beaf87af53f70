/*
 * Models a tree of bill rows for page layout. Each node wraps one DataRow and, when built, wraps
 * its BillName and BillDescription text into lines of at most charCount width units, counting
 * characters above code 128 as two, and compacts the lines when there are more than pageSize.
 * Children are linked through AddSubNode, InsertSubNode and MoveSubNodes, which set parentNode;
 * Level, PartNode and ParentRowCount are recomputed each time by walking those links.
 * PutDataToPage copies a node, optionally its ancestors first, and the children of a mini block
 * into consecutive child rows of a page row, and bFilled records that the node's full text was
 * written.
 */
using System;
using System.Collections;
using System.Data;
using Bill.Common;
using Bill.Common.Data;

namespace bill.dataAccess.Tools
{
    /// <summary>
    /// 结点对象基类
    /// </summary>
    public class BillNode : IDisposable
    {
        /// <summary>
        /// Child nodes in order; private, so derived classes change it only through the methods
        /// here.
        /// </summary>
        ArrayList m_arMember;
        protected DataRow m_dr;
        protected int m_charCount;
        protected int m_pageSize;
        /// <summary>
        /// Wrapped text lines; null when the node was built without a DataRow.
        /// </summary>
        protected ArrayList m_sl;
        /// <summary>
        /// Set once PutDataToPage has written this node; later writes put only one line, with the
        /// "(续)" mark for mini blocks.
        /// </summary>
        protected bool m_bFilled;
        protected BillNode m_parentNode;

        public BillNode(DataRow dr, int charCount, int pageSize)
        {
            m_arMember = new ArrayList();
            m_dr = dr;
            m_bFilled = false;
            m_charCount = charCount;
            m_pageSize = pageSize;
            // prepareStringList is virtual, so an override runs here before the derived
            // constructor body has set its own fields.
            if (dr != null)
                prepareStringList(charCount);
            m_parentNode = null;
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        public virtual void Dispose()
        {
            // Children first, so the whole subtree is released.
            for (int i = Count - 1; i >= 0; i--)
                this[i].Dispose();
            m_arMember.Clear();
            if (m_sl != null)
                m_sl.Clear();
        }
        /// <summary>
        /// Splits s at '\n' and wraps each part so a line's width stays within charCount, with
        /// characters above code 128 counting 2 and others 1. Example with charCount 4: 'ab中文'
        /// gives a=1, b=2, 中=4, then 文 would reach 6, so the lines are 'ab中' and '文'. Empty parts
        /// add no line.
        /// </summary>
        protected void SplitString(ArrayList ar, string s, int charCount)
        {
            string[] ss = s.Split('\n');
            foreach (string ts in ss)
            {
                string tst = ts;
                string ls = "";
                int count = 0;
                foreach (char c in tst.ToCharArray(0, tst.Length))
                {
                    int rc = Convert.ToInt32(c);
                    int ccount = 0;
                    if (rc > 128)
                        ccount = 2;
                    else
                        ccount = 1;
                    count += ccount;

                    // The overflowing character starts the next line, and the count restarts at
                    // its own width.
                    if (count > charCount)
                    {
                        ar.Add(ls);
                        ls = c.ToString();
                        count = ccount;
                    }
                    else
                        ls += c;
                }
                if (ls != "")
                    ar.Add(ls);
            }
        }
        /// <summary>
        /// 提供底层数据
        /// </summary>
        public DataRow Row
        {
            get
            {
                return this.m_dr;
            }
        }
        public int charCount
        {
            get
            {
                return m_charCount;
            }
        }
        public ArrayList Lines
        {
            get
            {
                return m_sl;
            }
        }
        /// <summary>
        /// 提供大节点
        /// </summary>
        public BillNode PartNode
        {
            get
            {
                // Starts at the node itself, so a Level 2 node returns itself and nodes above
                // Level 2 return null.
                BillNode arOwner = this;
                while (arOwner != null)
                {
                    if (arOwner.Level == 2)
                        return arOwner;
                    arOwner = arOwner.parentNode;
                }
                return null;
            }
        }
        /// <summary>
        /// 按每行容(字符数)纳字符数准备字符串列表
        /// </summary>
        /// <param name="charCount"></param>
        protected virtual void prepareStringList(int charCount)
        {
            m_sl = new ArrayList();
            string s = m_dr["BillName"].ToString();
            SplitString(m_sl, s, charCount);
            s = m_dr["BillDescription"].ToString();
            SplitString(m_sl, s, charCount);
            if (m_sl.Count > m_pageSize)//如果超过页大小则压缩
                CompactInfo();
        }
        public int pageSize
        {
            get
            {
                return m_pageSize;
            }
        }
        public int indexof(BillNode bn)
        {
            int index = -1;
            index = m_arMember.IndexOf(bn);
            return index;
        }
        public void InsertSubNode(int idx, BillNode bn)
        {
            m_arMember.Insert(idx, bn);
            bn.parentNode = this;
        }
        /// <summary>
        /// Joins the trimmed lines, keeping a break only after the first, and rewraps the result so
        /// later lines are packed full. Example: 'ab', 'c', 'de' becomes 'ab\ncde' before
        /// rewrapping.
        /// </summary>
        protected void CompactArrayList(ArrayList ar)
        {
            string ss = "";
            bool bFirst = true;
            foreach (string s in ar)
            {
                ss += s.Trim();
                if (bFirst)
                {
                    ss += '\n';
                    bFirst = false;
                }
            }
            ar.Clear();
            SplitString(ar, ss, m_charCount);
        }
        public virtual void CompactInfo()
        {
            CompactArrayList(m_sl);
        }
        /// <summary>
        /// With rowCount above zero, cuts its own lines to rowCount, or, if it has no more than
        /// that, trims its first child to rowCount - 1. With zero or less, keeps only the wrapped
        /// BillName and drops the description lines. Example: 5 lines and rowCount 3 leave the
        /// first 3.
        /// </summary>
        public virtual void TrimInfo(int rowCount)
        {
            if (rowCount > 0)
            {
                if (m_sl.Count > rowCount)
                    m_sl.RemoveRange(rowCount, m_sl.Count - rowCount);
                else if (Count > 0 && this[0].RowCount > rowCount - 1)
                    this[0].TrimInfo(rowCount - 1);

            }
            else
            {
                string s = m_dr["BillName"].ToString();
                m_sl.Clear();
                SplitString(m_sl, s, this.charCount);
            }
        }
        /// <summary>
        /// Moves children start to start+count-1 to the front of dstnode; walking backwards and
        /// inserting at 0 keeps their order: start 2, count 3 inserts 4, then 3, then 2. Each moved
        /// node's parent becomes dstnode.
        /// </summary>
        public void MoveSubNodes(BillNode dstnode, int start, int count)
        {
            for (int i = start + count - 1; i >= start; i--)
            {
                dstnode.InsertSubNode(0, this[i]);
                m_arMember.Remove(this[i]);
            }
        }
        /// <summary>
        /// Returns null for a root and for the last child, since the indexer returns null past the
        /// end.
        /// </summary>
        public BillNode GetNextSibling()
        {
            if (parentNode == null)
                return null;
            int index = parentNode.indexof(this);
            return parentNode[++index];
        }

        public bool bFilled
        {
            get
            {
                return m_bFilled;
            }
            set
            {
                m_bFilled = value;
            }
        }
        public virtual int RowCount
        {
            get
            {
                if (m_sl != null)
                    return m_sl.Count;
                return 0;
            }
        }
        /// <summary>
        /// 取往上BillNode
        /// </summary>
        public BillNode parentNode
        {
            get
            {
                return m_parentNode;
            }
            set
            {
                m_parentNode = value;
            }
        }
        /// <summary>
        /// 获取自己及其所有子节点的行数
        /// </summary>
        public int TotalRowCount
        {
            get
            {
                //取自己行数
                int count = RowCount;
                for (int i = 0; i < Count; i++)
                {
                    //取子节点的总行数
                    count += this[i].TotalRowCount;
                }
                return count;
            }
        }
        /// <summary>
        /// 增加一个子节点
        /// </summary>
        /// <param name="n"></param>
        public void AddSubNode(BillNode n)
        {
            m_arMember.Add(n);
            n.parentNode = this;
        }

        /// <summary>
        /// 返回所在的层次数
        /// </summary>
        public int Level
        {
            get
            {
                // The root is level 0.
                int l = 0;
                BillNode n = this;
                while (n.parentNode != null)
                {
                    l++;
                    n = n.parentNode;
                }
                return l;
            }
        }
        /// <summary>
        /// True when the node has children and none of them has children of its own.
        /// </summary>
        public bool bMiniBlock
        {
            get
            {
                if (Count <= 0)
                    return false;
                foreach (BillNode bn in m_arMember)
                {
                    if (bn.Count > 0)
                        return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Counts ancestor rows placed before this node: a first child adds its parent's full line
        /// count, any other child adds 1, and the parent's own value is added recursively. Example:
        /// the second child of P, where P is the first child of a root R with 3 lines, gives 1 + (3
        /// + 0) = 4.
        /// </summary>
        public int ParentRowCount
        {
            get
            {
                int i = 0;
                if (this.parentNode != null)
                {
                    if (this.parentNode.indexof(this) == 0)
                        i += this.parentNode.RowCount;
                    else
                        i++;
                    i += parentNode.ParentRowCount;
                }
                return i;
            }
        }
        /// <summary>
        /// Writes the node into the child rows of pageRow under the relation PageBillRelation,
        /// starting at index startRow, and returns the last index used. The page must have enough
        /// child rows or the indexing throws.
        /// </summary>
        public virtual int PutDataToPage(DataRow pageRow, int startRow, bool withParent)
        {
            DataRow[] arDataRow = pageRow.GetChildRows("PageBillRelation");
            int idx = startRow - 1;
            // Ancestors down from Level 1 are written first, each after the one above it, and this
            // node takes the next index. Example: startRow 0 and an unfilled Level 1 parent with 2
            // lines: the parent fills 0 and 1 and returns 1, so this node starts at 2.
            if (withParent && this.Level > 1)
                idx = this.parentNode.PutDataToPage(pageRow, startRow, withParent);
            idx++;
            int rowState = idx;
            BillData.DeepCopyBillData(m_dr, arDataRow[idx]);
            int id = ConvertType.Convert2Int(m_dr["BillOriginId"]);
            // 0 or -1 means no origin is set, so the node's own BillId is used.
            if (id == -1 || id == 0)
                id = (int)m_dr["BillId"];
            arDataRow[idx]["BillOriginId"] = id;
            arDataRow[idx]["BillOriginName"] = m_dr["BillName"];
            string tt = "";
            if (m_sl.Count > 0)
                tt = m_sl[0].ToString();
            if (bFilled && bMiniBlock)
                tt += "(续)";
            arDataRow[idx]["BillName"] = tt;
            // The first write puts all lines in consecutive rows, the first overwriting the
            // BillName set above; later writes keep that one row.
            if (!bFilled)
            {
                for (int i = 0; i < this.RowCount; i++)
                {
                    arDataRow[rowState]["BillName"] = m_sl[i];
                    rowState++;
                }
                idx = rowState - 1;
            }
            // Only a mini block writes its children, each right after the previous one and without
            // parents, since those are already written.
            if (bMiniBlock)
            {
                for (int i = 0; i < Count; i++)
                {
                    idx++;
                    idx = this[i].PutDataToPage(pageRow, idx, false);
                }
            }
            this.bFilled = true;
            return idx;
        }
        /// <summary>
        /// Collects mini blocks depth first in child order; children of a mini block are leaves, so
        /// the search stops there.
        /// </summary>
        public void GetMiniBlockList(ArrayList ar)
        {
            if (this.bMiniBlock)
                ar.Add(this);
            else
            {
                for (int i = 0; i < Count; i++)
                {
                    this[i].GetMiniBlockList(ar);
                }
            }
        }
        /// <summary>
        /// Returns null for an index at or past Count; a negative index still throws from
        /// ArrayList.
        /// </summary>
        public BillNode this[int index]
        {
            get
            {
                if (index < Count)
                    return (BillNode)m_arMember[index];
                return null;
            }
        }
        public int Count
        {
            get
            {
                return m_arMember.Count;
            }
        }
    }
}
