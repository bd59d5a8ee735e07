-- Node database: the file cabin with its sequence, the transaction, exception and notification
-- logs, and the node configuration. Run by the SQL Server stand-in at start (batches end at GO).
CREATE TABLE NODE_FILE_CABIN (
	FILE_ID int NOT NULL PRIMARY KEY,
	TRANS_ID varchar(50),
	FILE_NAME varchar(255),
	FILE_TYPE varchar(10),
	STATUS_CD varchar(20),
	DATAFLOW_NAME varchar(50),
	SUBMIT_DTTM datetime,
	FILE_CONTENT image,
	FILE_SIZE int,
	CREATED_DTTM datetime,
	CREATED_BY varchar(50),
	UPDATED_DTTM datetime,
	UPDATED_BY varchar(50)
)
GO
CREATE TABLE SYS_SEQUENCE_NO (
	TABLE_NAME varchar(50) NOT NULL PRIMARY KEY,
	LAST_USED_NUMBER int NOT NULL
)
GO
INSERT INTO SYS_SEQUENCE_NO (TABLE_NAME, LAST_USED_NUMBER) VALUES ('NODE_FILE_CABIN', 0)
GO
CREATE TABLE tblNodeTransactionLog (
	vchLogID varchar(50) NOT NULL PRIMARY KEY,
	vchTransID varchar(50),
	vchUserName varchar(50),
	vchDataFlow varchar(50),
	vchStatus varchar(20),
	vchMessage text,
	dtmLogDate datetime
)
GO
CREATE TABLE tblNodeExceptionLog (
	iLogID integer PRIMARY KEY,
	vchTransID varchar(50),
	vchQuery varchar(300),
	vchShrtMesg varchar(300),
	vchMesg varchar(1000),
	dtmLogDate datetime
)
GO
CREATE PROCEDURE spNode_InsExceptionLog @TransID varchar(50), @Query varchar(300), @ShrtMesg varchar(300), @Mesg varchar(1000)
AS
INSERT INTO tblNodeExceptionLog (vchTransID, vchQuery, vchShrtMesg, vchMesg, dtmLogDate)
VALUES (@TransID, @Query, @ShrtMesg, @Mesg, CURRENT_TIMESTAMP)
GO
CREATE TABLE tblNodeNotification (
	tblNodeNotification integer PRIMARY KEY,
	vchTransID varchar(50),
	iSubID int,
	vchNodeAddress varchar(255),
	vchDataFlow varchar(50),
	vchDocName varchar(255),
	vchDocType varchar(50),
	vchDocContent text
)
GO
CREATE TABLE tblNodeConfiguration (
	config_name varchar(100) NOT NULL PRIMARY KEY,
	status char(1),
	content text,
	category varchar(50),
	created_by varchar(50),
	created_dttm datetime,
	updated_by varchar(50),
	updated_dttm datetime
)
GO
