/*
 * Turns loosely typed values such as database cells into int, bool or double, where null, DBNull
 * and anything Convert rejects become 0 or false.
 */
using System;

namespace Bill.Common
{
	/// <summary>
	/// 数据类型转换：空值、DBNull 或不能转换的值给 0 / false。
	/// </summary>
	public static class ConvertType
	{
		public static int Convert2Int(object value)
		{
			try
			{
				return IsEmpty(value) ? 0 : Convert.ToInt32(value);
			}
			catch
			{
				// Format and overflow failures land here alike, so "abc" or 1e12 give 0.
				return 0;
			}
		}

		public static bool Convert2bool(object value)
		{
			try
			{
				return IsEmpty(value) ? false : Convert.ToBoolean(value);
			}
			catch
			{
				return false;
			}
		}

		public static double Convert2Double(object value)
		{
			try
			{
				return IsEmpty(value) ? 0 : Convert.ToDouble(value);
			}
			catch
			{
				return 0;
			}
		}

		private static bool IsEmpty(object value)
		{
			return value == null || value == DBNull.Value;
		}
	}
}
