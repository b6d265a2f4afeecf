-- The accounts database of firm 1 for the year 2026-2027: masters, vouchers, ledger, and the
-- functions and procedures that the screens call. Later years are copies made by F2.
-- sqlcmd -S "(LocalDB)\MSSQLLocalDB" -i Accounts.sql -v DBDir="<the DB folder beside Accounts.exe>"
CREATE DATABASE Acc12026
    ON (NAME = Acc12026, FILENAME = '$(DBDir)\Acc12026.mdf')
    LOG ON (NAME = Acc12026_log, FILENAME = '$(DBDir)\Acc12026_log.ldf');
GO
USE Acc12026;
GO
CREATE TABLE dbo.AccMstGroup (
    id int NOT NULL PRIMARY KEY,
    Descr nvarchar(100) NOT NULL
);
GO
CREATE TABLE dbo.AccMstState (
    id int NOT NULL PRIMARY KEY,
    Descr nvarchar(100) NOT NULL,
    StateCode nvarchar(5) NOT NULL
);
GO
-- HeadCode is given by the screen as max + 1; heads 1 to 9 are permanent.
CREATE TABLE dbo.AccMstAcHeads (
    HeadCode int NOT NULL PRIMARY KEY,
    GroupID int NOT NULL,
    HeadName nvarchar(100) NOT NULL,
    Address1 nvarchar(250) NULL,
    Address2 nvarchar(250) NULL,
    GSTIN nvarchar(50) NULL,
    Pan nvarchar(50) NULL,
    Mobile nvarchar(50) NULL,
    StateID int NULL,
    IGSTTag bit NOT NULL DEFAULT 0,
    OpeningBal decimal(18,2) NULL
);
GO
CREATE TABLE dbo.AccMstCompany (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Code nvarchar(50) NOT NULL,
    Descr nvarchar(100) NOT NULL
);
GO
-- Rates in percent.
CREATE TABLE dbo.AccMstTax (
    ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Descr nvarchar(100) NOT NULL,
    CGST decimal(5,2) NOT NULL,
    SGST decimal(5,2) NOT NULL,
    IGST decimal(5,2) NOT NULL
);
GO
CREATE TABLE dbo.AccMstCity (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Descr nvarchar(100) NOT NULL
);
GO
CREATE TABLE dbo.AccMstUnit (
    id int NOT NULL PRIMARY KEY,
    Descr nvarchar(50) NOT NULL
);
GO
CREATE TABLE dbo.AccMstProduct (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CompID int NOT NULL,
    HSNCode nvarchar(50) NOT NULL,
    Descr nvarchar(100) NOT NULL,
    Rate decimal(18,2) NOT NULL,
    OPQty decimal(18,2) NOT NULL,
    TaxID int NOT NULL,
    UnitID int NOT NULL
);
GO
-- VrType 1 cash, 2 journal, 5 sale, 7 purchase; a debit is positive and a credit negative.
CREATE TABLE dbo.AccTxnJournal (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    VrNo int NOT NULL,
    VrDate date NOT NULL,
    VrType int NOT NULL,
    HeadCode int NOT NULL,
    Amount decimal(18,2) NOT NULL,
    Particulars nvarchar(250) NULL
);
GO
CREATE TABLE dbo.AccTxnLedger (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    VrNo int NOT NULL,
    VrDate date NOT NULL,
    VrType int NOT NULL,
    HeadCode int NOT NULL,
    Amount decimal(18,2) NOT NULL,
    Particulars nvarchar(250) NULL
);
GO
-- Detail lines are saved before their header, so no detail has a foreign key to its header.
CREATE TABLE dbo.AccTxnSale (
    VrNo int NOT NULL PRIMARY KEY,
    VrDate date NOT NULL,
    HeadCode int NOT NULL,
    Address nvarchar(250) NULL,
    TotalAmount decimal(18,2) NOT NULL,
    TotalDiscount decimal(18,2) NOT NULL,
    TotalTaxableAmt decimal(18,2) NOT NULL,
    TotalCGST decimal(18,2) NOT NULL,
    TotalSGST decimal(18,2) NOT NULL,
    TotalIGST decimal(18,2) NOT NULL,
    NetAmt decimal(18,2) NOT NULL
);
GO
CREATE TABLE dbo.AccTxnSaleDtl (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    VrNo int NOT NULL,
    ProdID int NOT NULL,
    Rate decimal(18,2) NOT NULL,
    Qty decimal(18,2) NOT NULL,
    Amount decimal(18,2) NOT NULL,
    Discount decimal(18,2) NOT NULL,
    TaxableAmt decimal(18,2) NOT NULL,
    TaxID int NOT NULL,
    CGST decimal(18,2) NOT NULL,
    SGST decimal(18,2) NOT NULL,
    IGST decimal(18,2) NOT NULL,
    TotalAmt decimal(18,2) NOT NULL
);
GO
CREATE TABLE dbo.AccTxnPurchase (
    VrNo int NOT NULL PRIMARY KEY,
    VrDate date NOT NULL,
    InvNo nvarchar(50) NULL,
    InvDate date NOT NULL,
    HeadCode int NOT NULL,
    Address nvarchar(250) NULL,
    TotalAmount decimal(18,2) NOT NULL,
    TotalDiscount decimal(18,2) NOT NULL,
    TotalTaxableAmt decimal(18,2) NOT NULL,
    TotalCGST decimal(18,2) NOT NULL,
    TotalSGST decimal(18,2) NOT NULL,
    TotalIGST decimal(18,2) NOT NULL,
    NetAmt decimal(18,2) NOT NULL
);
GO
CREATE TABLE dbo.AccTxnPurchaseDtl (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    VrNo int NOT NULL,
    ProdID int NOT NULL,
    Rate decimal(18,2) NOT NULL,
    Qty decimal(18,2) NOT NULL,
    Amount decimal(18,2) NOT NULL,
    Discount decimal(18,2) NOT NULL,
    TaxableAmt decimal(18,2) NOT NULL,
    TaxID int NOT NULL,
    CGST decimal(18,2) NOT NULL,
    SGST decimal(18,2) NOT NULL,
    IGST decimal(18,2) NOT NULL,
    TotalAmt decimal(18,2) NOT NULL
);
GO
CREATE FUNCTION dbo.funGetClosingBal (@HeadCode int)
RETURNS decimal(18,2)
AS
BEGIN
    RETURN ISNULL((SELECT OpeningBal FROM dbo.AccMstAcHeads WHERE HeadCode = @HeadCode), 0)
        + ISNULL((SELECT SUM(Amount) FROM dbo.AccTxnLedger WHERE HeadCode = @HeadCode), 0);
END
GO
-- Lines whose voucher header was deleted do not count.
CREATE FUNCTION dbo.funGetStock (@ProdID int)
RETURNS decimal(18,2)
AS
BEGIN
    RETURN ISNULL((SELECT OPQty FROM dbo.AccMstProduct WHERE id = @ProdID), 0)
        + ISNULL((SELECT SUM(D.Qty) FROM dbo.AccTxnPurchaseDtl AS D INNER JOIN dbo.AccTxnPurchase AS H ON D.VrNo = H.VrNo WHERE D.ProdID = @ProdID), 0)
        - ISNULL((SELECT SUM(D.Qty) FROM dbo.AccTxnSaleDtl AS D INNER JOIN dbo.AccTxnSale AS H ON D.VrNo = H.VrNo WHERE D.ProdID = @ProdID), 0);
END
GO
-- Run in the new year's copy: keeps the masters, empties the vouchers and the ledger.
CREATE PROCEDURE dbo.sp_EMPTYTXNTABLES
AS
BEGIN
    SET NOCOUNT ON;
    TRUNCATE TABLE dbo.AccTxnJournal;
    TRUNCATE TABLE dbo.AccTxnLedger;
    TRUNCATE TABLE dbo.AccTxnSale;
    TRUNCATE TABLE dbo.AccTxnSaleDtl;
    TRUNCATE TABLE dbo.AccTxnPurchase;
    TRUNCATE TABLE dbo.AccTxnPurchaseDtl;
END
GO
-- An opening row (MonthID 0), then April to March (MonthID 1 to 12) with the calendar month,
-- its debits, credits and the balance after it, written as the ledger list writes it.
CREATE PROCEDURE dbo.sp_LEDGER_MONTHLY @HEADCODE int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Opening decimal(18,2) = ISNULL((SELECT OpeningBal FROM dbo.AccMstAcHeads WHERE HeadCode = @HEADCODE), 0);

    WITH Months AS (
        SELECT MonthID, MonthNo, MonthName
        FROM (VALUES (1, 4, 'April'), (2, 5, 'May'), (3, 6, 'June'), (4, 7, 'July'),
                     (5, 8, 'August'), (6, 9, 'September'), (7, 10, 'October'), (8, 11, 'November'),
                     (9, 12, 'December'), (10, 1, 'January'), (11, 2, 'February'), (12, 3, 'March'))
             AS M (MonthID, MonthNo, MonthName)
    ),
    Totals AS (
        SELECT M.MonthID, M.MonthNo, M.MonthName,
               ISNULL(SUM(IIF(L.Amount > 0, L.Amount, 0)), 0) AS Debit,
               ISNULL(SUM(IIF(L.Amount < 0, -L.Amount, 0)), 0) AS Credit
        FROM Months AS M
        LEFT OUTER JOIN dbo.AccTxnLedger AS L ON L.HeadCode = @HEADCODE AND MONTH(L.VrDate) = M.MonthNo
        GROUP BY M.MonthID, M.MonthNo, M.MonthName
    ),
    Entries AS (
        SELECT 0 AS MonthID, 0 AS MonthNo, 'Opening Balance' AS MonthName,
               IIF(@Opening > 0, @Opening, 0) AS Debit, IIF(@Opening < 0, -@Opening, 0) AS Credit,
               @Opening AS Bal
        UNION ALL
        SELECT MonthID, MonthNo, MonthName, Debit, Credit,
               @Opening + SUM(Debit - Credit) OVER (ORDER BY MonthID ROWS UNBOUNDED PRECEDING)
        FROM Totals
    )
    SELECT MonthID, MonthNo, MonthName AS Month, Debit, Credit,
           IIF(Bal < 0, CONVERT(nvarchar, ABS(Bal)) + ' Cr.', CONVERT(nvarchar, ABS(Bal)) + ' Dr.') AS Balance
    FROM Entries
    ORDER BY MonthID;
END
GO
-- The postings of one month (@Month, the calendar month) after an opening row (VrType 0,
-- VrNo 0) that holds the opening balance plus the months of the year before @MonthID.
CREATE PROCEDURE dbo.sp_Ledger @HEADCODE int, @MonthID int, @Month int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Opening decimal(18,2) = ISNULL((SELECT OpeningBal FROM dbo.AccMstAcHeads WHERE HeadCode = @HEADCODE), 0)
        + ISNULL((SELECT SUM(Amount) FROM dbo.AccTxnLedger
                  WHERE HeadCode = @HEADCODE AND (MONTH(VrDate) + 8) % 12 + 1 < @MonthID), 0);

    WITH Entries AS (
        SELECT 0 AS SortID, 0 AS VrType, 0 AS VrNo, CAST(NULL AS date) AS VrDate,
               CAST('Opening Balance' AS nvarchar(250)) AS Particulars, @Opening AS Amount
        UNION ALL
        SELECT id, VrType, VrNo, VrDate, Particulars, Amount
        FROM dbo.AccTxnLedger
        WHERE HeadCode = @HEADCODE AND MONTH(VrDate) = @Month
    ),
    Balances AS (
        SELECT VrType, VrNo, VrDate, Particulars, Amount, SortID,
               SUM(Amount) OVER (ORDER BY VrDate, VrNo, SortID ROWS UNBOUNDED PRECEDING) AS Bal
        FROM Entries
    )
    SELECT VrType, VrNo, VrDate, Particulars,
           IIF(Amount > 0, Amount, 0) AS Debit, IIF(Amount < 0, -Amount, 0) AS Credit,
           IIF(Bal < 0, CONVERT(nvarchar, ABS(Bal)) + ' Cr.', CONVERT(nvarchar, ABS(Bal)) + ' Dr.') AS Balance
    FROM Balances
    ORDER BY VrDate, VrNo, SortID;
END
GO
-- A product per row whose Descr contains @Cond, with its stock up to @EndDate.
CREATE PROCEDURE dbo.sp_STOCKREPORT @EndDate date, @Cond nvarchar(100)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT P.Descr AS Product, P.HSNCode AS [HSN Code], U.Descr AS Unit, P.OPQty AS [Opening Qty],
           ISNULL(B.Qty, 0) AS [Purchase Qty], ISNULL(S.Qty, 0) AS [Sale Qty],
           P.OPQty + ISNULL(B.Qty, 0) - ISNULL(S.Qty, 0) AS [Closing Qty]
    FROM dbo.AccMstProduct AS P
    LEFT OUTER JOIN dbo.AccMstUnit AS U ON P.UnitID = U.id
    OUTER APPLY (SELECT SUM(D.Qty) AS Qty FROM dbo.AccTxnPurchaseDtl AS D INNER JOIN dbo.AccTxnPurchase AS H ON D.VrNo = H.VrNo
                 WHERE D.ProdID = P.id AND H.VrDate <= @EndDate) AS B
    OUTER APPLY (SELECT SUM(D.Qty) AS Qty FROM dbo.AccTxnSaleDtl AS D INNER JOIN dbo.AccTxnSale AS H ON D.VrNo = H.VrNo
                 WHERE D.ProdID = P.id AND H.VrDate <= @EndDate) AS S
    WHERE P.Descr LIKE '%' + @Cond + '%'
    ORDER BY P.Descr;
END
GO
INSERT INTO dbo.AccMstGroup (id, Descr) VALUES
    (1, 'Cash-in-Hand'), (2, 'Duties & Taxes'), (3, 'Sales Accounts'), (4, 'Purchase Accounts'),
    (5, 'Sundry Debtors'), (6, 'Sundry Creditors'), (7, 'Bank Accounts'), (8, 'Capital Account'),
    (9, 'Direct Expenses'), (10, 'Indirect Expenses'), (11, 'Indirect Incomes');
INSERT INTO dbo.AccMstAcHeads (HeadCode, GroupID, HeadName, IGSTTag) VALUES
    (1, 1, 'Cash', 0), (2, 2, 'CGST Input', 0), (3, 2, 'SGST Input', 0), (4, 2, 'IGST Input', 0),
    (5, 3, 'Sales', 0), (6, 2, 'CGST Output', 0), (7, 4, 'Purchase', 0), (8, 2, 'SGST Output', 0),
    (9, 2, 'IGST Output', 0);
INSERT INTO dbo.AccMstState (id, Descr, StateCode) VALUES
    (1, 'Jammu and Kashmir', '01'), (2, 'Himachal Pradesh', '02'), (3, 'Punjab', '03'),
    (4, 'Chandigarh', '04'), (5, 'Uttarakhand', '05'), (6, 'Haryana', '06'), (7, 'Delhi', '07'),
    (8, 'Rajasthan', '08'), (9, 'Uttar Pradesh', '09'), (10, 'Bihar', '10'), (11, 'Sikkim', '11'),
    (12, 'Arunachal Pradesh', '12'), (13, 'Nagaland', '13'), (14, 'Manipur', '14'),
    (15, 'Mizoram', '15'), (16, 'Tripura', '16'), (17, 'Meghalaya', '17'), (18, 'Assam', '18'),
    (19, 'West Bengal', '19'), (20, 'Jharkhand', '20'), (21, 'Odisha', '21'),
    (22, 'Chhattisgarh', '22'), (23, 'Madhya Pradesh', '23'), (24, 'Gujarat', '24'),
    (26, 'Dadra and Nagar Haveli and Daman and Diu', '26'), (27, 'Maharashtra', '27'),
    (29, 'Karnataka', '29'), (30, 'Goa', '30'), (31, 'Lakshadweep', '31'), (32, 'Kerala', '32'),
    (33, 'Tamil Nadu', '33'), (34, 'Puducherry', '34'), (35, 'Andaman and Nicobar Islands', '35'),
    (36, 'Telangana', '36'), (37, 'Andhra Pradesh', '37'), (38, 'Ladakh', '38');
INSERT INTO dbo.AccMstTax (Descr, CGST, SGST, IGST) VALUES
    ('GST 0%', 0, 0, 0), ('GST 5%', 2.5, 2.5, 5), ('GST 12%', 6, 6, 12), ('GST 18%', 9, 9, 18),
    ('GST 28%', 14, 14, 28);
INSERT INTO dbo.AccMstUnit (id, Descr) VALUES (1, 'Nos'), (2, 'Kg'), (3, 'Ltr'), (4, 'Mtr'), (5, 'Box');
GO
