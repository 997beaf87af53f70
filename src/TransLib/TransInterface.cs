namespace TransLib
{
	/// <summary>
	///分包工程文件工具
	/// </summary>
	public interface IDistributeProject
	{
		/// <summary>
		/// 写入目标MDB数据库名称
		/// </summary>
		string MDBFileName
		{
			get;set;
		}
		/// <summary>
		/// 写入目标MDB数据库的连接字符串，自动替换MDBFileName属性中的MDB数据库名。
		/// </summary>
		string ConnectionString
		{
			get;set;
		}
		/// <summary>
		/// 在目标MDB数据库文件中增加指定子项目的信息
		/// </summary>
		bool DistributeProject(int prjid);
		/// <summary>
		/// 将指定子项目的信息导出到目标MDB数据库，并可更改目标MDB数据库文件名。
		/// </summary>
		bool ExportFile(int prjid,string FileName);
	}
	/// <summary>
	/// 解密狗验证设置为接口。
	/// </summary>
	public interface ITransSpecail
	{
		void DoSpecail();
	}

	/// <summary>
	/// 账单数据转换接口
	/// </summary>
	public interface ITransToXML
	{
		/// <summary>
		/// 需要返回XML格式文件内容
		/// </summary>
		string XMLtext
		{
			get;
		}
		/// <summary>
		/// 压缩版XML格式文件内容
		/// </summary>
		string ZipXMLtext
		{
			get;
		}
		/// <summary>
		/// 数据库连接字符串
		/// </summary>
		string ConnectString
		{
			get;set;
		}
		/// <summary>
		/// 管理节点ID
		/// </summary>
		string ManageNodeID
		{
			get;set;
		}
		/// <summary>
		/// 工程ID
		/// </summary>
		string ProjectID
		{
			get;set;
		}
		/// <summary>
		/// 执行账单数据转换函数
		/// </summary>
		void DoTrans();
	}
}
