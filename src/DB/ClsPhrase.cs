using Node.DEAdapter;
namespace Node.DEAdapter.DB {
	public class ClsPhrase {
		/// <summary>
		/// These codes differ from the ones in Phrase; for example MS-SQL is 0x01 there and 0x03
		/// here.
		/// </summary>
		public const byte KeyDBType = 0x01;
		/// <summary>
		///  Oracle
		/// </summary>
		public const byte ValueOracle = 0x02;
		/// <summary>
		///  MS-SQL
		/// </summary>
		public const byte ValueMSSql = 0x03;
		/// <summary>
		///  Unknown
		/// </summary>
		public const byte ValueUnknown = 0x04;
	}
}
