using Bill.Utils;

namespace TransLib
{
	/// <summary>
	/// 解密狗验证。
	/// </summary>
	public class TransSpecail:ITransSpecail
	{
		public TransSpecail()
		{

		}

		/// <summary>
		/// 解密狗验证函数
		/// </summary>
		public void DoSpecail()
		{
			Libs.sat_EC("{20C94128-6628-4765-A8CA-E7507DBAAE67}","<DONGLE_KEY>","0101");
		}
	}
}
