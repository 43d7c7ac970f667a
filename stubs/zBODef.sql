-- The ERP's Ice.zBODef definitions table, for the SQL Server stand-in: SQLite with SQL Server's column types.
-- Make the database with: sqlite3 erp.db < stubs/zBODef.sql
CREATE TABLE zBODef (
  ClassName nvarchar(128) NOT NULL,
  Description nvarchar(1000),
  ClassType nvarchar(20) NOT NULL,
  CreateDate datetime,
  SystemFlag bit NOT NULL,
  SysRowID uniqueidentifier NOT NULL,
  SysRevID timestamp
);
INSERT INTO zBODef (ClassName, Description, ClassType, CreateDate, SystemFlag, SysRowID) VALUES
  ('Customer', 'Customer maintenance', 'BO', '2014-03-01 00:00:00', 1, '0b1e2c64-2f1d-4c44-9a5e-1f3c1d7a0001'),
  ('SalesOrder', 'Sales order entry', 'BO', '2014-03-01 00:00:00', 1, '0b1e2c64-2f1d-4c44-9a5e-1f3c1d7a0002'),
  ('OrderAck', 'Sales order acknowledgment', 'Report', '2014-03-01 00:00:00', 1, '0b1e2c64-2f1d-4c44-9a5e-1f3c1d7a0003'),
  ('MrpExp', 'MRP process', 'Process', '2014-03-01 00:00:00', 1, '0b1e2c64-2f1d-4c44-9a5e-1f3c1d7a0004'),
  ('UDWidget', 'Widget maintenance', 'BO', '2021-06-15 10:30:00', 0, '0b1e2c64-2f1d-4c44-9a5e-1f3c1d7a0005'),
  ('UDReport', 'Widget report', 'Report', '2021-06-16 09:00:00', 0, '0b1e2c64-2f1d-4c44-9a5e-1f3c1d7a0006');
