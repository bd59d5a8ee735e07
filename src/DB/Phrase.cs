using Node.DEAdapter;
namespace Node.DEAdapter.DB {
	/// <summary>
	/// Define the database type and key for thread safe
	/// </summary>
	public class Phrase {
		/// <summary>
		/// MS-SQL
		/// </summary>
		public const byte ValueMSSql    = 0x01;
		/// <summary>
		/// Oracle
		/// </summary>
		public const byte ValueOracle   = 0x02;
		/// <summary>
		/// Sybase
		/// </summary>
		public const byte ValueSybase   = 0x03;
		/// <summary>
		/// Unknown
		/// </summary>
		public const byte ValueUnknown  = 0x04;

	
	}
}
