namespace altaTec.Data
{
	/// <summary>
	/// eDBReader 数据库访问帮助类
	/// </summary>
	internal class eDbReader
	{
		/// <summary>
		/// The class declares no other members.
		/// </summary>
		public eDbReader()
		{
		}
	}
}
