using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Bill.Utils
{
	/// <summary>
	/// 压缩与加密狗验证工具。
	/// </summary>
	public static class Libs
	{
		/// <summary>
		/// Compresses text with gzip and gives it as Base64, so it can be stored in a text column;
		/// "" for empty text and when it fails.
		/// </summary>
		public static string do_ZipStr(string s)
		{
			if (string.IsNullOrEmpty(s))
				return "";
			try
			{
				MemoryStream ms = new MemoryStream();
				using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
				{
					byte[] data = Encoding.UTF8.GetBytes(s);
					gz.Write(data, 0, data.Length);
				}
				return Convert.ToBase64String(ms.ToArray());
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Gives back the text do_ZipStr compressed, or "" for any text that is not such compressed
		/// text (a plain XML document among them).
		/// </summary>
		public static string do_UnZipStr(string s)
		{
			try
			{
				using (GZipStream gz = new GZipStream(new MemoryStream(Convert.FromBase64String(s)), CompressionMode.Decompress))
				using (StreamReader sr = new StreamReader(gz, Encoding.UTF8))
				{
					return sr.ReadToEnd();
				}
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Writes dstFile as a zip archive holding srcFile; level 0 stores it uncompressed.
		/// </summary>
		public static void do_ZipBillA(string srcFile, string dstFile, int level)
		{
			CompressionLevel cl = level == 0 ? CompressionLevel.NoCompression
				: (level < 6 ? CompressionLevel.Fastest : CompressionLevel.Optimal);
			using (FileStream fs = new FileStream(dstFile, FileMode.Create))
			using (ZipArchive zip = new ZipArchive(fs, ZipArchiveMode.Create))
			using (Stream entry = zip.CreateEntry(Path.GetFileName(srcFile), cl).Open())
			using (FileStream src = File.OpenRead(srcFile))
			{
				src.CopyTo(entry);
			}
		}

		/// <summary>
		/// 加密狗验证：向加密狗询问该产品与模块，没有加密狗或验证不通过时抛出异常。
		/// </summary>
		public static void sat_EC(string productId, string key, string module)
		{
			if (!DongleDevice.Verify(productId, key, module))
				throw new UnauthorizedAccessException("未找到加密狗，或加密狗验证失败。");
		}
	}
}
