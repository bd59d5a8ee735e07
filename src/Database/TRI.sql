-- TRI reporting database: the key sequences, the transformers and the SYS_* tables that the
-- version 4_0 transformers fill. Run by the SQL Server stand-in at start (batches end at GO).
CREATE TABLE sy_sequence_no (
	seq_no int NOT NULL PRIMARY KEY,
	table_name varchar(50) NOT NULL,
	last_used int NOT NULL
)
GO
INSERT INTO sy_sequence_no (seq_no, table_name, last_used) VALUES (1, 'SYS_FACILITY', 1);
INSERT INTO sy_sequence_no (seq_no, table_name, last_used) VALUES (2, 'SYS_REPORT', 1);
INSERT INTO sy_sequence_no (seq_no, table_name, last_used) VALUES (3, 'SYS_TRANSFER_LOCATION', 1);
INSERT INTO sy_sequence_no (seq_no, table_name, last_used) VALUES (4, 'SYS_WASTE_TREATMENT_DETAILS', 1);
INSERT INTO sy_sequence_no (seq_no, table_name, last_used) VALUES (5, 'SYS_SOURCE_REDUCTION_ACTIVITY', 1)
GO
CREATE TABLE DE_FLOW_TRANSFORMER (
	TRANSFORMER_ID int NOT NULL PRIMARY KEY,
	FLOW_ID int,
	TRANSFORMER_NAME varchar(100) NOT NULL,
	VERSION varchar(10) NOT NULL,
	STATUS char(1) NOT NULL,
	XSLT text,
	DESCRIPTION varchar(255)
)
GO
CREATE TABLE SYS_FACILITY (
	FACILITY_KEY int NOT NULL PRIMARY KEY,
	FACILITY_IDENTIFIER varchar(15),
	FACILITY_SITE_NAME varchar(80),
	LOCATION_ADDRESS varchar(100),
	CITY_NAME varchar(50),
	STATE_CODE char(2),
	POSTAL_CODE varchar(14)
)
GO
CREATE TABLE SYS_REPORT (
	REPORT_KEY int NOT NULL PRIMARY KEY,
	FACILITY_KEY int NOT NULL,
	REPORTING_YEAR int,
	CAS_NUMBER varchar(12),
	CHEMICAL_NAME varchar(100),
	CERTIFICATION_DATE datetime
)
GO
CREATE TABLE SYS_TRI_SUBMISSION (
	SUBMISSION_KEY integer PRIMARY KEY,
	FACILITY_KEY int NOT NULL,
	TRI_SUBMISSION_IDENTIFIER varchar(50),
	TRANSACTION_TYPE varchar(20),
	STATUS varchar(20),
	CREATED_DTTM datetime DEFAULT CURRENT_TIMESTAMP
)
GO
CREATE TABLE SYS_TRANSFER_LOCATION (
	TRANSFER_LOCATION_KEY int NOT NULL PRIMARY KEY,
	REPORT_KEY int NOT NULL,
	LOCATION_NAME varchar(80),
	CITY_NAME varchar(50),
	STATE_CODE char(2),
	TRANSFER_QUANTITY decimal(14,4)
)
GO
CREATE TABLE SYS_WASTE_TREATMENT_DETAILS (
	WASTE_TREATMENT_DETAILS_KEY int NOT NULL PRIMARY KEY,
	REPORT_KEY int NOT NULL,
	WASTE_STREAM_CODE varchar(10),
	TREATMENT_EFFICIENCY decimal(5,2)
)
GO
CREATE TABLE SYS_SOURCE_REDUCTION_ACTIVITY (
	SOURCE_REDUCTION_ACTIVITY_KEY int NOT NULL PRIMARY KEY,
	REPORT_KEY int NOT NULL,
	ACTIVITY_CODE varchar(10),
	METHOD_CODE varchar(10)
)
GO
INSERT INTO DE_FLOW_TRANSFORMER (TRANSFORMER_ID, FLOW_ID, TRANSFORMER_NAME, VERSION, STATUS, XSLT, DESCRIPTION) VALUES (1, 1, 'TRI_FACILITY_4_0', '4_0', 'A',
'<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:TRI="http://www.exchangenetwork.net/schema/TRI/4" exclude-result-prefixes="TRI">
	<xsl:template match="/">
		<NewDataSet>
			<xsl:for-each select="//TRI:Facility">
				<SYS_FACILITY>
				<FACILITY_KEY><xsl:value-of select="FACILITY_KEY"/></FACILITY_KEY>
				<FACILITY_IDENTIFIER><xsl:value-of select="TRI:FacilityIdentifier"/></FACILITY_IDENTIFIER>
				<FACILITY_SITE_NAME><xsl:value-of select="TRI:FacilitySiteName"/></FACILITY_SITE_NAME>
				<LOCATION_ADDRESS><xsl:value-of select="TRI:LocationAddressText"/></LOCATION_ADDRESS>
				<CITY_NAME><xsl:value-of select="TRI:LocalityName"/></CITY_NAME>
				<STATE_CODE><xsl:value-of select="TRI:StateCode"/></STATE_CODE>
				<POSTAL_CODE><xsl:value-of select="TRI:AddressPostalCode"/></POSTAL_CODE>
				</SYS_FACILITY>
			</xsl:for-each>
		</NewDataSet>
	</xsl:template>
</xsl:stylesheet>',
'SYS_FACILITY rows from a TRI 4 submission')
GO
INSERT INTO DE_FLOW_TRANSFORMER (TRANSFORMER_ID, FLOW_ID, TRANSFORMER_NAME, VERSION, STATUS, XSLT, DESCRIPTION) VALUES (2, 1, 'TRI_REPORT_4_0', '4_0', 'A',
'<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:TRI="http://www.exchangenetwork.net/schema/TRI/4" exclude-result-prefixes="TRI">
	<xsl:template match="/">
		<NewDataSet>
			<xsl:for-each select="//TRI:Report">
				<SYS_REPORT>
				<REPORT_KEY><xsl:value-of select="REPORT_KEY"/></REPORT_KEY>
				<FACILITY_KEY><xsl:value-of select="../TRI:Facility/FACILITY_KEY"/></FACILITY_KEY>
				<REPORTING_YEAR><xsl:value-of select="TRI:ReportingYear"/></REPORTING_YEAR>
				<CAS_NUMBER><xsl:value-of select="TRI:CASNumber"/></CAS_NUMBER>
				<CHEMICAL_NAME><xsl:value-of select="TRI:ChemicalName"/></CHEMICAL_NAME>
				<CERTIFICATION_DATE><xsl:value-of select="TRI:CertificationDate"/></CERTIFICATION_DATE>
				</SYS_REPORT>
			</xsl:for-each>
		</NewDataSet>
	</xsl:template>
</xsl:stylesheet>',
'SYS_REPORT rows from a TRI 4 submission')
GO
INSERT INTO DE_FLOW_TRANSFORMER (TRANSFORMER_ID, FLOW_ID, TRANSFORMER_NAME, VERSION, STATUS, XSLT, DESCRIPTION) VALUES (3, 1, 'TRI_SUBMISSION_4_0', '4_0', 'A',
'<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:TRI="http://www.exchangenetwork.net/schema/TRI/4" exclude-result-prefixes="TRI">
	<xsl:template match="/">
		<NewDataSet>
			<xsl:for-each select="//TRI:Submission">
				<SYS_TRI_SUBMISSION>
				<FACILITY_KEY><xsl:value-of select="TRI:Facility/FACILITY_KEY"/></FACILITY_KEY>
				<TRI_SUBMISSION_IDENTIFIER><xsl:value-of select="TRI:SubmissionIdentifier"/></TRI_SUBMISSION_IDENTIFIER>
				<TRANSACTION_TYPE><xsl:value-of select="TRI:TransactionType"/></TRANSACTION_TYPE>
				<STATUS>Received</STATUS>
				</SYS_TRI_SUBMISSION>
			</xsl:for-each>
		</NewDataSet>
	</xsl:template>
</xsl:stylesheet>',
'SYS_TRI_SUBMISSION rows from a TRI 4 submission')
GO
INSERT INTO DE_FLOW_TRANSFORMER (TRANSFORMER_ID, FLOW_ID, TRANSFORMER_NAME, VERSION, STATUS, XSLT, DESCRIPTION) VALUES (4, 1, 'TRI_REPORT_TRANSFER_LOCATION_4_0', '4_0', 'A',
'<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:TRI="http://www.exchangenetwork.net/schema/TRI/4" exclude-result-prefixes="TRI">
	<xsl:template match="/">
		<NewDataSet>
			<xsl:for-each select="//TRI:TransferLocation">
				<SYS_TRANSFER_LOCATION>
				<TRANSFER_LOCATION_KEY><xsl:value-of select="TRANSFER_LOCATION_KEY"/></TRANSFER_LOCATION_KEY>
				<REPORT_KEY><xsl:value-of select="../REPORT_KEY"/></REPORT_KEY>
				<LOCATION_NAME><xsl:value-of select="TRI:LocationName"/></LOCATION_NAME>
				<CITY_NAME><xsl:value-of select="TRI:LocalityName"/></CITY_NAME>
				<STATE_CODE><xsl:value-of select="TRI:StateCode"/></STATE_CODE>
				<TRANSFER_QUANTITY><xsl:value-of select="TRI:TransferQuantity"/></TRANSFER_QUANTITY>
				</SYS_TRANSFER_LOCATION>
			</xsl:for-each>
		</NewDataSet>
	</xsl:template>
</xsl:stylesheet>',
'SYS_TRANSFER_LOCATION rows from a TRI 4 submission')
GO
INSERT INTO DE_FLOW_TRANSFORMER (TRANSFORMER_ID, FLOW_ID, TRANSFORMER_NAME, VERSION, STATUS, XSLT, DESCRIPTION) VALUES (5, 1, 'TRI_REPORT_WASTE_TREATMENT_DETAILS_4_0', '4_0', 'A',
'<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:TRI="http://www.exchangenetwork.net/schema/TRI/4" exclude-result-prefixes="TRI">
	<xsl:template match="/">
		<NewDataSet>
			<xsl:for-each select="//TRI:WasteTreatmentDetails">
				<SYS_WASTE_TREATMENT_DETAILS>
				<WASTE_TREATMENT_DETAILS_KEY><xsl:value-of select="WASTE_TREATMENT_DETAILS_KEY"/></WASTE_TREATMENT_DETAILS_KEY>
				<REPORT_KEY><xsl:value-of select="../REPORT_KEY"/></REPORT_KEY>
				<WASTE_STREAM_CODE><xsl:value-of select="TRI:WasteStreamCode"/></WASTE_STREAM_CODE>
				<TREATMENT_EFFICIENCY><xsl:value-of select="TRI:TreatmentEfficiencyPercent"/></TREATMENT_EFFICIENCY>
				</SYS_WASTE_TREATMENT_DETAILS>
			</xsl:for-each>
		</NewDataSet>
	</xsl:template>
</xsl:stylesheet>',
'SYS_WASTE_TREATMENT_DETAILS rows from a TRI 4 submission')
GO
INSERT INTO DE_FLOW_TRANSFORMER (TRANSFORMER_ID, FLOW_ID, TRANSFORMER_NAME, VERSION, STATUS, XSLT, DESCRIPTION) VALUES (6, 1, 'TRI_REPORT_SOURCE_REDUCTION_ACTIVITY_4_0', '4_0', 'A',
'<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:TRI="http://www.exchangenetwork.net/schema/TRI/4" exclude-result-prefixes="TRI">
	<xsl:template match="/">
		<NewDataSet>
			<xsl:for-each select="//TRI:SourceReductionActivity">
				<SYS_SOURCE_REDUCTION_ACTIVITY>
				<SOURCE_REDUCTION_ACTIVITY_KEY><xsl:value-of select="SOURCE_REDUCTION_ACTIVITY_KEY"/></SOURCE_REDUCTION_ACTIVITY_KEY>
				<REPORT_KEY><xsl:value-of select="../REPORT_KEY"/></REPORT_KEY>
				<ACTIVITY_CODE><xsl:value-of select="TRI:SourceReductionActivityCode"/></ACTIVITY_CODE>
				<METHOD_CODE><xsl:value-of select="TRI:SourceReductionMethodCode"/></METHOD_CODE>
				</SYS_SOURCE_REDUCTION_ACTIVITY>
			</xsl:for-each>
		</NewDataSet>
	</xsl:template>
</xsl:stylesheet>',
'SYS_SOURCE_REDUCTION_ACTIVITY rows from a TRI 4 submission')
GO
