/*
 * Rebuilds one bill's resource-price entries in the PrjRCJPrice and prjMajorRCJ tables from the
 * in-memory MajorRCJTable of a BillData. Execute first deletes this bill's stored rows, then
 * inserts one row per non-bDZCL resource: priced ones go to PrjRCJPrice and zero- or null-priced
 * ones to prjMajorRCJ. Execute then calls ExecuteDZCL, which does the same for bDZCL resources,
 * matching them against the project-wide bDZCL entries by name, spec and units. Each insert pass
 * fills a DataSet through an OleDbDataAdapter with a command builder and writes the new rows back
 * with Update. The caller owns the connection and must open it before calling Execute.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using Bill.Common.Data;

namespace bill.dataAccess
{
    /// <summary>
    /// Keeps the connection, project id, bill id, bill code and bill data from the constructor, and
    /// uses them in every query and in every inserted row.
    /// </summary>
    public class UpdateRCJPriceHlp
    {
        OleDbConnection conn;
        int prjid;
        string billcode;
        string billdoc;
        int billid;
        BillData m_bd;
        /// <summary>
        /// Only stores the arguments; nothing touches the database until Execute is called.
        /// </summary>
        public UpdateRCJPriceHlp(OleDbConnection Aconn, int Aprjid,int Abillid, string Abillcode, BillData Abd)
        {
            conn = Aconn;
            prjid = Aprjid;
            billid=Abillid;
            billcode = Abillcode;
            m_bd = Abd;
        }



        /// <summary>
        /// Sums Amount over the rows of a copy of MajorRCJTable that have a nonzero Price, have
        /// bDZCL set and match the extra filter. For example, matching rows with Amounts 3.5 and 2
        /// give 5.5.
        /// </summary>
        private double GetDZCLAmount(string filter)
        {
            DataTable dt = m_bd.MajorRCJTable.Copy();
            
            // The caller's filter is appended after "and", so it must be a complete DataTable
            // filter expression that uses MajorRCJTable column names.
            string s = string.Format("{0}<>0 and bDZCL=true and ", "Price") + filter;
            DataRow[] rs = dt.Select(s);
            double price;
            double result = 0;
            foreach(DataRow r in rs)
            {
                price = 0;
                try
                {
                    // If Amount can't be converted, such as a DBNull that makes Convert throw, the
                    // row adds 0 instead of stopping the sum.
                    price = Convert.ToDouble(r["Amount"]);
                }
                catch
                {
                }
                result = result + price;
            }
            dt.Dispose();
            return result;

        }
        /// <summary>
        /// Syncs bDZCL resources. Priced ones update an existing project entry with the same name,
        /// spec and units, or else get a new PrjRCJPrice row. Zero-priced ones get a prjMajorRCJ
        /// row only if no entry with that name, spec and units exists yet.
        /// </summary>
        private void ExecuteDZCL()
        {
            BillData bd = m_bd;

            DataRow[] rs = bd.MajorRCJTable.Select(string.Format("{0}<>0 and bDZCL=true", "Price"));
            OleDbCommand cmd;

            // Format slot {0} is the bill id and {1} is the project id. The LIKE pattern removes
            // only rows that this bill created, so bill 7 matches "7.12" but not "17.3".
            cmd = new OleDbCommand(string.Format("delete from PrjRCJPrice where prjid={1} and  bDZCL=true and  SrcAttrib like '{0}.%'",billid,prjid), conn);
            cmd.ExecuteNonQuery();

            cmd.CommandText = "Select max(PrjRCJPriceID) from PRJRCJPrice";
            int prjRCJPriceID = 0;
            try
            {
                // When the table is empty, MAX returns DBNull and the cast throws; the empty catch
                // leaves the id at 0, so new ids start at 1.
                prjRCJPriceID = (int)cmd.ExecuteScalar();
            }
            catch
            { }
            int i = 0;

            // Holds the filter strings already handled. A later duplicate resource is skipped, so
            // it can't overwrite the price set for the first one.
            ArrayList al = new ArrayList();
            DataSet ds = new DataSet();
            // Loads every bDZCL price row of the project, not just this bill's, so entries left by
            // other bills can be matched and repriced.
            OleDbDataAdapter da = new OleDbDataAdapter("Select * from PrjRcjPrice where bDZCL=true and prjid=" + prjid.ToString(), conn);
            OleDbCommandBuilder cmdb = new OleDbCommandBuilder(da);
            da.Fill(ds, "prjRcjPrice");
            ReaderWriterLock rwLocker = new ReaderWriterLock();
            rwLocker.AcquireWriterLock(-1);
            try
            {
                DataTable rcjprice_dt = ds.Tables[0];

                foreach (DataRow billrcj_r in rs)
                {
                    // Quotes are doubled for the DataTable filter.
                    string s = string.Format("{0}='{1}' and {2}='{3}' and {4}='{5}'",
                        "Name", FixRCJPriceHlp.EscapeFilter(billrcj_r["MajorRCJName"]),
                        "SpecName", FixRCJPriceHlp.EscapeFilter(billrcj_r["MajorRCJDescription"]),
                        "Units", FixRCJPriceHlp.EscapeFilter(billrcj_r["MajorRCJUnits"]));
                    string s2 = string.Format("{0}='{1}' and {2}='{3}' and {4}='{5}'",
                        "MajorRCJName", FixRCJPriceHlp.EscapeFilter(billrcj_r["MajorRCJName"]),
                        "MajorRCJDescription", FixRCJPriceHlp.EscapeFilter(billrcj_r["MajorRCJDescription"]),
                        "MajorRCJUnits", FixRCJPriceHlp.EscapeFilter(billrcj_r["MajorRCJUnits"]));
                    if (al.IndexOf(s, 0, al.Count) != -1)
                    {
                        continue;
                    }
                    al.Add(s);
                    DataRow[] rs2;
                    // Rows found here keep their Amount and row number. Only Price and bFixedPrice
                    // are replaced.
                    rs2 = rcjprice_dt.Select(s, "");
                    if (rs2 != null && rs2.Length > 0)
                    {
                        rs2[0]["Price"] = billrcj_r["Price"];
                        rs2[0]["bFixedPrice"] = billrcj_r["bFixedPrice"];
                        
                    }
                    else
                    {
                        // New ids continue from the table maximum; i numbers this bill's new rows,
                        // giving RowNum values such as "B1.1", "B1.2" for bill code B1.
                        prjRCJPriceID++;
                        i++;
                        DataRow newrow = ds.Tables[0].NewRow();
                        newrow["PrjID"] = prjid;
                        newrow["PrjRCJPriceID"] = prjRCJPriceID;
                        newrow["RowNum"] = billcode+"."+i.ToString();
                        newrow["BillCode"] = "";
                        newrow["BillRowCode"] = "";
                        newrow["Code"] = billrcj_r["MajorRCJCode"];
                        newrow["Name"] = billrcj_r["MajorRCJName"];
                        newrow["SpecName"] = billrcj_r["MajorRCJDescription"];
                        newrow["Units"] = billrcj_r["MajorRCJUnits"];
                        newrow["Attrib"] = billrcj_r["MajorRCJAttrib"];
                        newrow["SrcAttrib"] = string.Format("{0}.{1}", billid, billrcj_r["MajorRCJInfoID"]);
                        
                        newrow["Price"] = billrcj_r["Price"];
                        // The amount is the total over all MajorRCJTable rows with this name,
                        // description and units, because duplicates are merged into this one row.
                        newrow["Amount"] = GetDZCLAmount(s2);
                        newrow["bFixedPrice"] = billrcj_r["bFixedPrice"];
                        newrow["bDZCL"] = true;
                        newrow["BasicListID"] = billrcj_r["BasicListID"];
                        ds.Tables[0].Rows.Add(newrow);
                    }
                }

                // Writes the price changes before the prjMajorRCJ pass begins, so an exception in
                // that pass leaves these changes already stored.
                da.Update(ds, "prjRcjPrice");


            // Unlike the non-bDZCL selection in Execute, this filter does not include null prices.
            DataRow[] rows=bd.MajorRCJTable.Select(string.Format("{0}=0 and bDZCL=true", "Price"));
            // The bill id goes through the format and the project id is concatenated. Only this
            // bill's bDZCL rows are removed, as in the price-table delete above.
            cmd.CommandText = string.Format("delete from PrjMajorRCJ where bDZCL=true and SrcAttrib like '{0}.%' and prjid="+prjid.ToString(),billid);
            cmd.ExecuteNonQuery();

            cmd.CommandText = "Select max(PrjMajorRCJID) from prjMajorRCJ";
            prjRCJPriceID = 0;
            try
            {
                prjRCJPriceID = (int)cmd.ExecuteScalar();
            }
            catch
            { }
            i = 0;
            al.Clear();
            // Reuses the same DataSet under a second table name. The new adapter and command
            // builder now serve only prjMajorRCJ.
            da = new OleDbDataAdapter("Select * from prjMajorRCJ where bDZCL=true and prjid=" + prjid.ToString(), conn);
            cmdb = new OleDbCommandBuilder(da);
            da.Fill(ds, "prjMajorRCJ");
            rcjprice_dt = ds.Tables["prjMajorRCJ"];
            foreach (DataRow billrcj_r in rows)
            {
                string s = string.Format("{0}='{1}' and {2}='{3}' and {4}='{5}'",
                    "Name", FixRCJPriceHlp.EscapeFilter(billrcj_r["MajorRCJName"]),
                    "SpecName", FixRCJPriceHlp.EscapeFilter(billrcj_r["MajorRCJDescription"]),
                    "Units", FixRCJPriceHlp.EscapeFilter(billrcj_r["MajorRCJUnits"]));
                DataRow[] rs2;
                rs2 = rcjprice_dt.Select(s, "");
                if (rs2 != null && rs2.Length > 0)
                {
                    // Rows added earlier in this loop are in the table too, so a duplicate
                    // resource within the bill is inserted once.
                    continue;
                }
                prjRCJPriceID++;
                i++;
                DataRow newrow = ds.Tables["prjMajorRCJ"].NewRow();
                newrow["PrjID"] = prjid;
                newrow["PrjMajorRCJID"] = prjRCJPriceID;
                newrow["RowNum"] = billcode + "." + i.ToString();
                newrow["BillCode"] = "";
                newrow["BillRowCode"] = "";
                newrow["Code"] = billrcj_r["MajorRCJCode"];
                newrow["Name"] = billrcj_r["MajorRCJName"];
                newrow["SpecName"] = billrcj_r["MajorRCJDescription"];
                newrow["Units"] = billrcj_r["MajorRCJUnits"];
                newrow["Attrib"] = billrcj_r["MajorRCJAttrib"];
                newrow["SrcAttrib"] = string.Format("{0}.{1}", billid, billrcj_r["MajorRCJInfoID"]);
                newrow["bDZCL"] = true;
                newrow["BasicListID"] = billrcj_r["BasicListID"];
                ds.Tables["prjMajorRCJ"].Rows.Add(newrow);
            }
            }
            catch(Exception e)
            {
                // An error is written to debug output and passed on to the caller, so the
                // main-resource update below does not run.
                System.Diagnostics.Debug.Write(e);
                throw;
            }
            finally
            {
                rwLocker.ReleaseWriterLock();
            }
            da.Update(ds, "prjMajorRCJ");
            da.Dispose();
            ds.Dispose();

        }
        /// <summary>
        /// Replaces this bill's stored resource rows and then calls ExecuteDZCL, so the bDZCL pass
        /// always runs after the non-bDZCL rows are written.
        /// </summary>
        public void Execute()
        {
            BillData bd = m_bd;

            // The billcode parameter is reused by the second delete below. A null bill code is
            // sent as an empty string.
            OleDbCommand cmd=new OleDbCommand(string.Format("delete from PRJRCJPrice where prjid={0} and  billcode=?", prjid), conn); 
            cmd.Parameters.AddWithValue("@billcode", billcode ?? "");
            cmd.ExecuteNonQuery();
            cmd.CommandText=string.Format("delete from prjMajorRCJ where prjid={0} and  billcode=?", prjid);
            cmd.ExecuteNonQuery();
            // The next delete has no placeholder, so the parameter is removed first. This delete
            // also clears the project's non-bDZCL prjMajorRCJ rows that have an empty bill code.
            cmd.Parameters.Clear();
            cmd.CommandText = string.Format("delete from prjMajorRCJ where prjid={0} and  billcode='' and bDZCL=false",prjid); 
            cmd.ExecuteNonQuery();

            // Only priced non-bDZCL resources go to PrjRCJPrice. Zero or null prices are handled
            // further down.
            DataRow[] rs = bd.MajorRCJTable.Select(string.Format("{0}<>0 and bDZCL=false","Price"));
            
            
            cmd.CommandText= "Select max(PrjRCJPriceID) from PRJRCJPrice";
            int prjRCJPriceID = 0;
            try
            {
                // An empty table yields DBNull, the cast throws, and numbering starts from 1.
                prjRCJPriceID=(int)cmd.ExecuteScalar();
            }
            catch
            {}
            int i=0;

            
            
            DataSet ds = new DataSet();
            // This uses the same filter as the delete above, so the fill loads no rows for this
            // bill. It supplies the column schema for NewRow and the command builder.
            OleDbDataAdapter da = new OleDbDataAdapter(string.Format("Select * from PrjRcjPrice where prjid={0} and billcode=?", prjid), conn);
            da.SelectCommand.Parameters.AddWithValue("@billcode", billcode ?? "");
            OleDbCommandBuilder cmdb = new OleDbCommandBuilder(da);
            da.Fill(ds,"prjRcjPrice");
            ReaderWriterLock rwLocker = new ReaderWriterLock();
            rwLocker.AcquireWriterLock(-1);
            try
            {

                foreach (DataRow r in rs)
                {
                    prjRCJPriceID++;
                    i++;
                    DataRow rr = ds.Tables[0].NewRow();
                    rr["PrjID"] = prjid;
                    rr["PrjRCJPriceID"] = prjRCJPriceID;
                    rr["RowNum"] = billcode + "." + i.ToString();
                    rr["BillCode"] = billcode;
                    // Takes the parent bill row through the BillMajorRCJRelation relation of the
                    // bill data. A resource with no parent gets an empty BillRowCode.
                    DataRow parentrow = r.GetParentRow("BillMajorRCJRelation");
                    if(parentrow!=null)
                        rr["BillRowCode"] = parentrow["Code"];
                    else
                        rr["BillRowCode"] = "";

                    rr["Code"] = r["MajorRCJCode"];
                    rr["Name"] = r["MajorRCJName"];
                    rr["SpecName"] = r["MajorRCJDescription"];
                    rr["Units"] = r["MajorRCJUnits"];
                    rr["Attrib"] = r["MajorRCJAttrib"];
                    rr["SrcAttrib"] = string.Format("{0}.{1}", billid, r["MajorRCJInfoID"]);
                    rr["Price"] = r["Price"];
                    rr["Amount"] = r["Amount"];
                    rr["bFixedPrice"] = r["bFixedPrice"];
                    rr["FBType"] = r["MajorRCJFBType"];
                    rr["FBPerson"] = r["MajorRCJFBPerson"];
                    rr["bDZCL"] = false;
                    rr["BasicListID"] = r["BasicListID"];
                    ds.Tables[0].Rows.Add(rr);
                }
                // Inserts the price rows before the prjMajorRCJ ids are read.
                da.Update(ds, "prjRcjPrice");

                // Zero and null prices both count as unpriced here, so each non-bDZCL resource
                // ends up in exactly one of the two tables.
                DataRow[] rows=bd.MajorRCJTable.Select(string.Format("({0}=0 or {0} is null) and bDZCL=false","Price")); 

                cmd.CommandText= "Select max(PrjMajorRCJID) from prjMajorRCJ";
                prjRCJPriceID=0;
                try
                {
                    prjRCJPriceID=(int)cmd.ExecuteScalar();
                }
                catch
                {}
                // Row numbering restarts for the second table, so both tables can hold a RowNum
                // such as "B1.1".
                i=0;


            // The adapter is replaced. The Update after the finally block therefore writes only
            // the prjMajorRCJ table.
            da = new OleDbDataAdapter(string.Format("Select * from prjMajorRCJ where prjid={0} and  billcode=?", prjid), conn);
            da.SelectCommand.Parameters.AddWithValue("@billcode", billcode ?? "");
            cmdb = new OleDbCommandBuilder(da);
            da.Fill(ds,"prjMajorRCJ");
            foreach (DataRow r in rows)
            {
                prjRCJPriceID++;
                i++;
                DataRow rr = ds.Tables["prjMajorRCJ"].NewRow();
                rr["PrjID"] = prjid;
                rr["PrjMajorRCJID"] = prjRCJPriceID;
                rr["RowNum"] = billcode + "." + i.ToString();
                rr["BillCode"] = billcode;
                DataRow parentrow = r.GetParentRow("BillMajorRCJRelation");
                if(parentrow!=null)
                    rr["BillRowCode"] = parentrow["Code"];
                else
                    rr["BillRowCode"] = "";

                rr["Code"] = r["MajorRCJCode"];
                rr["Name"] = r["MajorRCJName"];
                rr["SpecName"] = r["MajorRCJDescription"];
                rr["Units"] = r["MajorRCJUnits"];
                rr["Attrib"] = r["MajorRCJAttrib"];
                rr["SrcAttrib"] = string.Format("{0}.{1}", billid, r["MajorRCJInfoID"]);
                rr["FBType"] = r["MajorRCJFBType"];
                rr["FBPerson"] = r["MajorRCJFBPerson"];
                rr["bDZCL"] = false;
                rr["BasicListID"] = r["BasicListID"];
                ds.Tables["prjMajorRCJ"].Rows.Add(rr);
            }
            }
            finally
            {
                rwLocker.ReleaseWriterLock();
            }
            da.Update(ds, "prjMajorRCJ");
            da.Dispose();
            ds.Dispose();

            // Runs only if everything above succeeded, because an exception leaves the method
            // before this line.
            ExecuteDZCL();

        }
    }
}
