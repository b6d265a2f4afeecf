-- The FirmInfo database: the firms, their financial years, settings and users.
-- sqlcmd -S "(LocalDB)\MSSQLLocalDB" -i FirmInfo.sql -v DBDir="<the DB folder beside Accounts.exe>"
CREATE DATABASE FirmInfo
    ON (NAME = FirmInfo, FILENAME = '$(DBDir)\FirmInfo.mdf')
    LOG ON (NAME = FirmInfo_log, FILENAME = '$(DBDir)\FirmInfo_log.ldf');
GO
USE FirmInfo;
GO
CREATE TABLE dbo.FiMstFirm (
    id int NOT NULL PRIMARY KEY,
    CompanyName nvarchar(100) NOT NULL,
    Address nvarchar(250) NULL,
    PAN nvarchar(50) NULL,
    GSTIN nvarchar(50) NULL,
    TagLine nvarchar(250) NULL,
    BankName nvarchar(100) NULL,
    AcNo nvarchar(50) NULL,
    IFSC nvarchar(50) NULL,
    Mobile nvarchar(50) NULL,
    Logo varbinary(max) NULL
);
GO
CREATE TABLE dbo.FiMstFinYear (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Code int NOT NULL,
    Descr nvarchar(50) NOT NULL,
    CompID int NOT NULL,
    DBName nvarchar(50) NOT NULL,
    StartDate date NOT NULL,
    EndDate date NOT NULL,
    NextDBName nvarchar(50) NULL
);
GO
-- Code 1: sale rates include tax; Code 2: purchase rates include tax.
CREATE TABLE dbo.FiMstSettings (
    Code int NOT NULL,
    CompId int NOT NULL,
    Value bit NOT NULL,
    PRIMARY KEY (Code, CompId)
);
GO
CREATE TABLE dbo.FiMstUser (
    id int NOT NULL PRIMARY KEY,
    UserName nvarchar(50) NOT NULL,
    Password nvarchar(50) NOT NULL
);
GO
INSERT INTO dbo.FiMstFirm (id, CompanyName) VALUES (1, 'My Firm');
INSERT INTO dbo.FiMstFinYear (Code, Descr, CompID, DBName, StartDate, EndDate)
    VALUES (2026, '2026-2027', 1, 'Acc12026', '2026-04-01', '2027-03-31');
INSERT INTO dbo.FiMstSettings (Code, CompId, Value) VALUES (1, 1, 0), (2, 1, 0);
INSERT INTO dbo.FiMstUser (id, UserName, Password) VALUES (1, 'admin', 'admin');
GO
