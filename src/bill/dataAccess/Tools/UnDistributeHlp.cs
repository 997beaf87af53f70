/*
 * Turns a distributed bill document back into a plain one by dropping rows without units,
 * restoring the original names and materials, inserting the given rows after matching codes, and
 * folding every page into the first. A document that is not distributed is returned unchanged.
 */
using System;

using Bill.Common.Data;
using Bill.Utils;



namespace bill.dataAccess.Tools
{
	//取消分摊表
	public class UnDistributeHlp
	{
		public UnDistributeHlp()
		{

		}

		private static int FindBillRowByCode(BillData bd , string code)
		{
			for(int i = 0 ; i < bd.BillTable.Rows.Count ;i++)
			{
				// Returns the first match. Inserted rows copy the code, so the original row keeps
				// matching: with M1 and then M2 for a code at index 5, M1 goes to 6 and M2 then to
				// 6, ahead of M1.
				if(bd.BillTable.Rows[i]["Code"].ToString() == code)return i;
			}
			return -1;
		}

		public static string UnDistributeBillDoc(string billdoc , System.Data.DataRow[] mbRows)
		{
			BillData bd = new BillData();
			try
			{
				bd.bUpdateHeadSum = false;
				bd.XmlData = billdoc;
				if(!bd.IsDistributed)return billdoc;

				//删除非定额行
				System.Data.DataRow[] delrs = bd.BillTable.Select("units='' or units is null","");
				for(int i = delrs.Length-1 ;i>=0 ;i--)
					bd.BillTable.Rows.Remove(delrs[i]);

				//删除分摊的字段和名称
				delrs = bd.BillTable.Select("units<>''" , "");
				foreach(System.Data.DataRow dr in delrs)
				{
					dr["BillName"]=dr["BillOriginName"];
					dr["BillMRCJ"] = dr["BillOriginMRCJ"];
					dr["BillCharacter"] = "";
					dr["BillWorkInfo"] = "";
				}

				foreach(System.Data.DataRow tdr in mbRows)
				{
					string code = tdr["Code"].ToString();
					if(code == "")continue;
					int billrowidx = FindBillRowByCode(bd, code);
					if(billrowidx == -1)continue;
					System.Data.DataRow dr0 = bd.BillTable.Rows[billrowidx];
					System.Data.DataRow dr = bd.BillTable.NewRow();
					dr["PageId"] = dr0["PageId"];
					dr["OrderCode"] = dr0["OrderCode"];
					dr["Code"] = dr0["Code"];
					dr["BillName"] = tdr["Name"];
					dr["Units"] = tdr["Units"];
					dr["Amount"] = tdr["Amount"];
					dr["BillAttrib"] = "模";
					bd.BillTable.Rows.InsertAt(dr, billrowidx+1);
				}
				//重算页码
				int newpageid = (int)bd.PageTable.Rows[0]["PageId"] ;
				int pageshownum = 1;
				int pagerownum = 1;
				string pageheadername = bd.PageTable.Rows[0]["PagePartName"].ToString();
				for(int i = 1 ; i < bd.PageTable.Rows.Count ; i ++)
				{
					delrs = bd.BillTable.Select(string.Format("{0}={1}" , "PageId" , bd.PageTable.Rows[i]["PageId"]),"OrderCode");
					// Starts at k = 1, so the first row of each later page never moves and is
					// removed with its page below.
					for(int k = 1; k < delrs.Length ; k ++)
					{
						System.Data.DataRow dr = delrs[k];
						if(k == 1)//页头取分部名称+页码
						{
							{
								// The second row acts as the page head: a name equal to the
								// current head once "(续)" is stripped is a repeat and stays
								// behind; a new name moves and becomes the head.
								string pageheadershowedname = dr["BillName"].ToString().Replace("(续)","");
								if(pageheadershowedname == pageheadername)continue;
								else
								{
									pageshownum ++;
									pageheadername = pageheadershowedname;
									dr["PageId"] = newpageid;
								}
							}
						}
						else
						{
							pagerownum ++;
							dr["PageId"] = newpageid;
						}
					}
				}
				// All pages except the first are removed, leaving a single page. The rows not moved
				// (the repeated heads) are removed with their page.
				for(int i = bd.PageTable.Rows.Count-1 ; i >0 ; i --)
				{
					foreach(System.Data.DataRow dr in bd.PageTable.Rows[i].GetChildRows("PageBillRelation"))
						bd.BillTable.Rows.Remove(dr);
					bd.PageTable.Rows.Remove(bd.PageTable.Rows[i]);
				}
				

				System.Data.DataRow dr1 = bd.BillTable.NewRow();
				dr1["PageId"] = newpageid;
				// A blank row ends the page, and OrderCode is then renumbered 0, 1, 2… in
				// collection order.
				bd.BillTable.Rows.Add(dr1);
				int t = 0;
				foreach(System.Data.DataRow tdr in bd.BillTable.Rows)if(tdr.RowState != System.Data.DataRowState.Deleted){tdr["OrderCode"] = t;t++;}
				bd.IsDistributed = false;
				
				//顺带修改页码,一个分部合成一张表
				if(bd.PageTable.Rows.Count>0)bd.UpdateBillIdx(bd.PageTable.Rows[0]);
							
				bd.AcceptChanges();
				string str = bd.XmlData;
				return str;
			}
			finally
			{
				// Also runs on the early return, so the BillData is disposed in every case.
				bd.Clear();
				bd.Dispose();
			}


		}
	}



	
	
}
