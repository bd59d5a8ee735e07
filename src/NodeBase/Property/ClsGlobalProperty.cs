namespace Node.DEAdapter.NodeBase.Property
{
	/// <summary>
	/// The keys and values under which the node configuration is stored. They take the numbers of
	/// Phrase.ClsPhrase, where keys and values share one numbering from 0 to 29.
	/// </summary>
	public enum ClsGlobalProperty : byte
	{
		ConstPropNameNodeBase = 0,
		ConstPropNameConfigFileLocation = 1,
		ConstPropNameConfigFile = 3,
		ConstPropNameConnStr = 4,
		ConstPropNameConfigDbType = 5,
		ConstPropValueConfigDbOracle = 6,
		ConstPropValueConfigDbMSSQLServer = 7,
		ConstPropValueConfigDbOLEDB = 8,
		ConstPropNameConfigBizMode = 9,
		ConstPropValueSchemaBizModeFromBiztalk = 10,
		ConstPropValueSchemaBizModeFromClass = 11,
		ConstPropNameBizAdapterDLLName = 12,
		ConstPropNameBizClassName = 13,
		ConstPropNameHashMapBizMethodForBiztalkEntry = 14,
		ConstPropNameSchemaType = 15,
		ConstPropNameSchemaLocation = 16,
		ConstPropNameSchemaMapperCategory = 17,
		ConstPropNameHashMapSchemaService = 18,
		ConstPropNameCdxUriPrefix = 19,
		ConstPropNameCdxServiceDataSet = 20,
		ConstPropNameProxyUrl = 21,
		ConstPropNameProxyUserId = 22,
		ConstPropNameProxyPassword = 23,
		ConstPropNameTransactionPrefix = 24,
		ConstPropNameHashMapServices = 25,
		ConstPropNameHashMapAuthenticate = 26,
		ConstPropNameHashMapBSLServices = 27,
		ConstPropNameHashMapDLLTables = 28,
		ConstPropNameHashMapNodeTables = 29
	}
}
