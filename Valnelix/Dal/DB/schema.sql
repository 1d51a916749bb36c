-- Schema of the Valnelix database (SQLite). The empty-database template DB/empty.db3 and the
-- Access stand-in DB/empty.mdb are made from it when the library is built. Object tables
-- (PWClassObject) share the first columns: ID, UUID (32 hex), Name, CreatedDate, DeletedDate (alive
-- while NULL or before CreatedDate), ChangedDate, Status and Parameters (4-character keys,
-- "key=value&..." with the values URL-encoded). Dates are text 'yyyy-MM-dd HH:mm:ss'.
-- The per-interval minute logs Minute_Log_<minutes> are made by PWMinuteLog.AlterTable.
-- Radio modules and meters (PWModule); Type as PWModule.TYPE_*
CREATE TABLE [Module] (
  [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [UUID] TEXT DEFAULT '',
  [Name] TEXT DEFAULT '',
  [CreatedDate] DATETIME,
  [DeletedDate] DATETIME,
  [ChangedDate] DATETIME,
  [Status] INT DEFAULT 0,
  [Parameters] TEXT DEFAULT '',
  [Type] INT DEFAULT -1,
  [MACAddress] TEXT DEFAULT '',
  [HWVersion] TEXT DEFAULT '',
  [ProtocolVersion] TEXT DEFAULT '',
  [FWVersion] DATETIME DEFAULT '2007-06-01 00:00:00',
  [FirstSeenDate] DATETIME DEFAULT '2007-06-01 00:00:00',
  [LastSeenDate] DATETIME DEFAULT '2007-06-01 00:00:00',
  [LastInfoDate] DATETIME DEFAULT '2007-06-01 00:00:00',
  [LogDate] DATETIME DEFAULT '2007-06-01 00:00:00',
  [Hz] INT DEFAULT 0,
  [OffNoise] DOUBLE DEFAULT 0,
  [OffTotal] DOUBLE DEFAULT 0,
  [GainA] DOUBLE DEFAULT 0,
  [GainB] DOUBLE DEFAULT 0,
  [FirstSeenLogAddress] INT DEFAULT -1,
  [LogAddress] INT DEFAULT -1,
  [LastCompleteAddress] INT DEFAULT -1,
  [AbsHour] INT DEFAULT 0,
  [ResetLog] INT DEFAULT 0,
  [FeatureSet] TEXT DEFAULT ''
);
-- Network gateways (PWGateway); Type in lower case
CREATE TABLE [Gateway] (
  [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [UUID] TEXT DEFAULT '',
  [Name] TEXT DEFAULT '',
  [CreatedDate] DATETIME,
  [DeletedDate] DATETIME,
  [ChangedDate] DATETIME,
  [Status] INT DEFAULT 0,
  [Parameters] TEXT DEFAULT '',
  [Type] TEXT DEFAULT '',
  [Host] TEXT DEFAULT '',
  [Port] INT DEFAULT 0,
  [Model] TEXT DEFAULT '',
  [FirstSeenDate] DATETIME DEFAULT '2007-06-01 00:00:00',
  [LastSeenDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
-- Radio networks (PWNetwork): parent of their modules
CREATE TABLE [Network] (
  [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [UUID] TEXT DEFAULT '',
  [Name] TEXT DEFAULT '',
  [CreatedDate] DATETIME,
  [DeletedDate] DATETIME,
  [ChangedDate] DATETIME,
  [Status] INT DEFAULT 0,
  [Parameters] TEXT DEFAULT '',
  [PortName] TEXT DEFAULT '',
  [Type] TEXT DEFAULT ''
);
-- Appliances (PWAppliance): child of their module
CREATE TABLE [Appliance] (
  [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [UUID] TEXT DEFAULT '',
  [Name] TEXT DEFAULT '',
  [CreatedDate] DATETIME,
  [DeletedDate] DATETIME,
  [ChangedDate] DATETIME,
  [Status] INT DEFAULT 0,
  [Parameters] TEXT DEFAULT '',
  [Type] TEXT DEFAULT '',
  [FirstSeenDate] DATETIME DEFAULT '2007-06-01 00:00:00',
  [LastSeenDate] DATETIME DEFAULT '2007-06-01 00:00:00',
  [DoNotSwitchOff] BIT DEFAULT 0,
  [NotInNetwork] BIT DEFAULT 0,
  [SkipInTotals] BIT DEFAULT 0,
  [IsProducer] BIT DEFAULT 0,
  [RespondToBroadcasts] BIT DEFAULT 0,
  [TariffType] INT DEFAULT 1,
  [TotalUsage] DOUBLE DEFAULT 0,
  [TotalResetDate] DATETIME DEFAULT '2007-06-01 00:00:00'
);
-- Groups of appliances (PWGroup)
CREATE TABLE [Group] (
  [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [UUID] TEXT DEFAULT '',
  [Name] TEXT DEFAULT '',
  [CreatedDate] DATETIME,
  [DeletedDate] DATETIME,
  [ChangedDate] DATETIME,
  [Status] INT DEFAULT 0,
  [Parameters] TEXT DEFAULT '',
  [Type] TEXT DEFAULT '',
  [Hidden] BIT DEFAULT 0,
  [UseBroadcast] BIT DEFAULT 0,
  [BroadcastMac] TEXT DEFAULT ''
);
-- Rooms (PWRoom): parent of modules and appliances
CREATE TABLE [Room] (
  [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [UUID] TEXT DEFAULT '',
  [Name] TEXT DEFAULT '',
  [CreatedDate] DATETIME,
  [DeletedDate] DATETIME,
  [ChangedDate] DATETIME,
  [Status] INT DEFAULT 0,
  [Parameters] TEXT DEFAULT '',
  [Type] TEXT DEFAULT ''
);
-- Schedules (PWSchedule): per weekday (0 = Monday) 96 quarter-hour values, ';'-separated
CREATE TABLE [Schedule] (
  [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [UUID] TEXT DEFAULT '',
  [Name] TEXT DEFAULT '',
  [CreatedDate] DATETIME,
  [DeletedDate] DATETIME,
  [ChangedDate] DATETIME,
  [Status] INT DEFAULT 0,
  [Parameters] TEXT DEFAULT '',
  [Day_0] TEXT DEFAULT '',
  [Day_1] TEXT DEFAULT '',
  [Day_2] TEXT DEFAULT '',
  [Day_3] TEXT DEFAULT '',
  [Day_4] TEXT DEFAULT '',
  [Day_5] TEXT DEFAULT '',
  [Day_6] TEXT DEFAULT '',
  [Disabled] BIT DEFAULT 0
);
-- Schedule of an appliance or group (PWScheduleItem): child of the appliance, group and schedule
CREATE TABLE [Schedule_Item] (
  [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [UUID] TEXT DEFAULT '',
  [Name] TEXT DEFAULT '',
  [CreatedDate] DATETIME,
  [DeletedDate] DATETIME,
  [ChangedDate] DATETIME,
  [Status] INT DEFAULT 0,
  [Parameters] TEXT DEFAULT '',
  [ScheduleID] INT DEFAULT 0,
  [Priority] INT DEFAULT 0
);
-- Switch inputs (PWTrigger): child of their module
CREATE TABLE [Trigger] (
  [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [UUID] TEXT DEFAULT '',
  [Name] TEXT DEFAULT '',
  [CreatedDate] DATETIME,
  [DeletedDate] DATETIME,
  [ChangedDate] DATETIME,
  [Status] INT DEFAULT 0,
  [Parameters] TEXT DEFAULT '',
  [PortMask] INT DEFAULT 0
);
-- Tariffs (PWTariff): TariffType a LogDataType value; PeakDays ISO weekdays, '12345' = Monday to Friday
CREATE TABLE [Tariff] (
  [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [UUID] TEXT DEFAULT '',
  [Name] TEXT DEFAULT '',
  [CreatedDate] DATETIME,
  [DeletedDate] DATETIME,
  [ChangedDate] DATETIME,
  [Status] INT DEFAULT 0,
  [Parameters] TEXT DEFAULT '',
  [TariffType] INT DEFAULT 1,
  [StartDate] DATETIME DEFAULT '2007-06-01 00:00:00',
  [Tariff] DOUBLE DEFAULT 0,
  [PeakTariff] DOUBLE DEFAULT 0,
  [CO2PerkWh] DOUBLE DEFAULT 0,
  [FirstPeakHour] INT DEFAULT -1,
  [LastPeakHour] INT DEFAULT -1,
  [PeakDays] TEXT DEFAULT ''
);
-- Settings by name (PWSetting)
CREATE TABLE [Setting] (
  [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [UUID] TEXT DEFAULT '',
  [Name] TEXT DEFAULT '',
  [CreatedDate] DATETIME,
  [DeletedDate] DATETIME,
  [ChangedDate] DATETIME,
  [Status] INT DEFAULT 0,
  [Parameters] TEXT DEFAULT '',
  [Value] TEXT DEFAULT ''
);
-- Personal information by name (PWPersonalInfo); Type I hidden, B yes/no, else text
CREATE TABLE [Personal_Info] (
  [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [UUID] TEXT DEFAULT '',
  [Name] TEXT DEFAULT '',
  [CreatedDate] DATETIME,
  [DeletedDate] DATETIME,
  [ChangedDate] DATETIME,
  [Status] INT DEFAULT 0,
  [Parameters] TEXT DEFAULT '',
  [Type] TEXT DEFAULT '',
  [Value] TEXT DEFAULT '',
  [XmlOrder] INT DEFAULT 0,
  [Required] BIT DEFAULT 0
);
-- Interface texts (PWTranslation): one column per language
CREATE TABLE [Translation] (
  [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [UUID] TEXT DEFAULT '',
  [Name] TEXT DEFAULT '',
  [CreatedDate] DATETIME,
  [DeletedDate] DATETIME,
  [ChangedDate] DATETIME,
  [Status] INT DEFAULT 0,
  [Parameters] TEXT DEFAULT '',
  [Form] TEXT DEFAULT '',
  [Code] TEXT DEFAULT '',
  [en] TEXT DEFAULT '',
  [nl] TEXT DEFAULT '',
  [de] TEXT DEFAULT '',
  [fr] TEXT DEFAULT ''
);
-- Links between objects, with history (Relation); types are table names
CREATE TABLE [Relation] (
  [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [ParentType] TEXT,
  [ParentID] INT,
  [ChildType] TEXT,
  [ChildID] INT,
  [CreatedDate] DATETIME,
  [DeletedDate] DATETIME,
  [ChangedDate] DATETIME
);
CREATE INDEX [Relation_Parent] ON [Relation] ([ParentType],[ParentID]);
CREATE INDEX [Relation_Child] ON [Relation] ([ChildType],[ChildID]);
-- Type lists (PWType): Class is the table of the class the types belong to
CREATE TABLE [Type] (
  [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
  [Class] TEXT,
  [Code] TEXT,
  [Title] TEXT,
  [Image] TEXT DEFAULT ''
);
-- Temperature and humidity per module and time (PWSenseLog)
CREATE TABLE [Sense_Log] (
  [ModuleID] INT DEFAULT 0,
  [RoomID] INT DEFAULT 0,
  [LogDate] DATETIME,
  [Temperature] DOUBLE DEFAULT 0,
  [Humidity] DOUBLE DEFAULT 0,
  [ChangedDate] DATETIME
);
CREATE INDEX [Sense_Log_Key] ON [Sense_Log] ([ModuleID],[LogDate]);
-- Temperature and humidity per module and time (PWSenseLog), newest readings not stored yet
CREATE TABLE [Sense_Log_tmp] (
  [ModuleID] INT DEFAULT 0,
  [RoomID] INT DEFAULT 0,
  [LogDate] DATETIME,
  [Temperature] DOUBLE DEFAULT 0,
  [Humidity] DOUBLE DEFAULT 0,
  [ChangedDate] DATETIME
);
CREATE INDEX [Sense_Log_tmp_Key] ON [Sense_Log_tmp] ([ModuleID],[LogDate]);
-- Energy per appliance, tariff type and day, one column per hour (PWApplianceLog)
CREATE TABLE [Appliance_Log] (
  [ApplianceID] INT DEFAULT 0,
  [TariffType] INT DEFAULT 1,
  [LogDate] DATETIME,
  [TotalUsage] DOUBLE DEFAULT 0,
  [Usage_00] DOUBLE DEFAULT 1E-09,
  [Usage_01] DOUBLE DEFAULT 1E-09,
  [Usage_02] DOUBLE DEFAULT 1E-09,
  [Usage_03] DOUBLE DEFAULT 1E-09,
  [Usage_04] DOUBLE DEFAULT 1E-09,
  [Usage_05] DOUBLE DEFAULT 1E-09,
  [Usage_06] DOUBLE DEFAULT 1E-09,
  [Usage_07] DOUBLE DEFAULT 1E-09,
  [Usage_08] DOUBLE DEFAULT 1E-09,
  [Usage_09] DOUBLE DEFAULT 1E-09,
  [Usage_10] DOUBLE DEFAULT 1E-09,
  [Usage_11] DOUBLE DEFAULT 1E-09,
  [Usage_12] DOUBLE DEFAULT 1E-09,
  [Usage_13] DOUBLE DEFAULT 1E-09,
  [Usage_14] DOUBLE DEFAULT 1E-09,
  [Usage_15] DOUBLE DEFAULT 1E-09,
  [Usage_16] DOUBLE DEFAULT 1E-09,
  [Usage_17] DOUBLE DEFAULT 1E-09,
  [Usage_18] DOUBLE DEFAULT 1E-09,
  [Usage_19] DOUBLE DEFAULT 1E-09,
  [Usage_20] DOUBLE DEFAULT 1E-09,
  [Usage_21] DOUBLE DEFAULT 1E-09,
  [Usage_22] DOUBLE DEFAULT 1E-09,
  [Usage_23] DOUBLE DEFAULT 1E-09,
  [ChangedDate] DATETIME
);
CREATE INDEX [Appliance_Log_Key] ON [Appliance_Log] ([ApplianceID],[LogDate]);
-- Switch periods of scan modules (PWScanLog)
CREATE TABLE [Scan_Log] (
  [ModuleID] INT DEFAULT 0,
  [RoomID] INT DEFAULT 0,
  [SwitchOnDate] DATETIME,
  [SwitchOffDate] DATETIME,
  [Minutes] INT DEFAULT 0,
  [ChangedDate] DATETIME
);
-- Pulses per module and log time from pulse loggers (PWPulseLog), until summed into the appliance log
CREATE TABLE [Pulse_Log] (
  [ModuleID] INT DEFAULT 0,
  [LogDate] DATETIME,
  [PulseCount] DOUBLE DEFAULT 0,
  [ChangedDate] DATETIME
);
-- Processed flash log entries of power modules (PWPowerModuleLog); LogAddress = LogIndex / 4
CREATE TABLE [Module_Data_Buffer] (
  [ModuleID] INT DEFAULT 0,
  [LogAddress] INT DEFAULT 0,
  [LogIndex] INT DEFAULT 0,
  [LogDate] DATETIME,
  [Valid] BIT DEFAULT 0,
  [Usage] DOUBLE DEFAULT 0,
  [IsProduction] BIT DEFAULT 0,
  [ProcessedDate] DATETIME
);
-- Processed flash log entries of sensor modules (PWSensorModuleLog)
CREATE TABLE [Sensor_Data_Buffer] (
  [ModuleID] INT DEFAULT 0,
  [LogAddress] INT DEFAULT 0,
  [LogIndex] INT DEFAULT 0,
  [LogDate] DATETIME,
  [Valid] BIT DEFAULT 0,
  [ValueA] DOUBLE DEFAULT 0,
  [ValueB] DOUBLE DEFAULT 0,
  [ProcessedDate] DATETIME
);
-- Module types (PWModule.TypeList): by type number; "unknown" is the fallback
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Module','unknown','Unknown module','type_-1');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Module','-1','Unknown module','type_-1');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Module','0','Coordinator','type_0');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Module','1','Plug module','type_1');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Module','2','Plug module (router)','type_2');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Module','3','Switch','type_3');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Module','5','Climate sensor','type_5');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Module','6','Motion sensor','type_6');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Module','100','Battery module','type_100');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Module','1001','Electricity meter','type_1001');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Module','1002','Water meter','type_1002');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Module','1003','Gas meter','type_1003');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Module','1004','Sub meter','type_1004');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Module','1005','Pulse meter','type_1005');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Module','1009','Combined meter','type_1009');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Module','1010','Gateway module','type_1010');
-- Appliance, group and room types: "unknown" (groups: "report") is the fallback, "pwcentral" the central meter
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Appliance','unknown','Unknown appliance','unknown');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Appliance','pwcentral','Central meter','pwcentral');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Group','report','Group','group');
-- Tariff types by TariffType (LogDataType value; 257 = electricity production)
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Tariff','1','Electricity','electricity');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Tariff','2','Gas','gas');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Tariff','257','Electricity production','production');
INSERT INTO [Type] ([Class],[Code],[Title],[Image]) VALUES ('Room','unknown','Room','room');
INSERT INTO [Setting] ([UUID],[Name],[CreatedDate],[Value]) VALUES ('00000000000000000000000000000001','DatabaseVersion','2011-06-02 00:00:00','2011-06-02');
-- The yes/no items of the personal info (the wizard shows them as check boxes), in agreement
-- with the settings' defaults (sharing on, no update e-mails)
INSERT INTO [Personal_Info] ([Name],[Type],[Value]) VALUES ('SendInfo','B','True');
INSERT INTO [Personal_Info] ([Name],[Type],[Value]) VALUES ('SendData','B','True');
INSERT INTO [Personal_Info] ([Name],[Type],[Value]) VALUES ('ReceiveUpdate','B','False');
