/*
 * Checks that the SQL scripts copied beside the test binaries define what the windows query. Load
 * keeps only the CREATE TABLE, FUNCTION and PROCEDURE batches of a script and adds them to a DacFx
 * model. AssertSchema validates that model and then looks up each expected table, column, scalar
 * function and procedure in the dbo schema.
 */
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Dac;
using Microsoft.SqlServer.Dac.Model;
using Xunit;

namespace Accounts.Tests;

/// <summary>
/// Loads the database scripts that ship with the program into a DacFx model, and checks that it is
/// valid and holds every table, column, function and procedure that the screens use.
/// </summary>
public class SchemaTests
{
    [Fact]
    public void FirmInfoHoldsWhatTheLoginAndFirmScreensRead()
    {
        // Each value lists a table's expected columns, separated by single spaces.
        AssertSchema("FirmInfo.sql", new()
        {
            ["FiMstFirm"] = "id CompanyName Address PAN GSTIN TagLine BankName AcNo IFSC Mobile Logo",
            ["FiMstFinYear"] = "id Code Descr CompID DBName StartDate EndDate NextDBName",
            ["FiMstSettings"] = "Code CompId Value",
            ["FiMstUser"] = "id UserName Password",
        });
    }

    [Fact]
    public void AccountsHoldsWhatTheMastersVouchersAndReportsUse()
    {
        // Column names match case-insensitively, so ID here and id elsewhere pass whatever case
        // the script uses.
        AssertSchema("Accounts.sql", new()
        {
            ["AccMstAcHeads"] = "HeadCode GroupID HeadName Address1 Address2 GSTIN Pan Mobile StateID IGSTTag OpeningBal",
            ["AccMstGroup"] = "id Descr",
            ["AccMstState"] = "id Descr StateCode",
            ["AccMstCompany"] = "id Code Descr",
            ["AccMstTax"] = "ID Descr CGST SGST IGST",
            ["AccMstUnit"] = "id Descr",
            ["AccMstCity"] = "id Descr",
            ["AccMstProduct"] = "id CompID HSNCode Descr Rate OPQty TaxID UnitID",
            ["AccTxnJournal"] = "id VrNo VrDate VrType HeadCode Amount Particulars",
            ["AccTxnLedger"] = "id VrNo VrDate VrType HeadCode Amount Particulars",
            ["AccTxnSale"] = "VrNo VrDate HeadCode Address TotalAmount TotalDiscount TotalTaxableAmt TotalCGST TotalSGST TotalIGST NetAmt",
            ["AccTxnSaleDtl"] = "id VrNo ProdID Rate Qty Amount Discount TaxableAmt TaxID CGST SGST IGST TotalAmt",
            ["AccTxnPurchase"] = "VrNo VrDate InvNo InvDate HeadCode Address TotalAmount TotalDiscount TotalTaxableAmt TotalCGST TotalSGST TotalIGST NetAmt",
            ["AccTxnPurchaseDtl"] = "id VrNo ProdID Rate Qty Amount Discount TaxableAmt TaxID CGST SGST IGST TotalAmt",
        },
        functions: ["funGetClosingBal", "funGetStock"],
        procedures: ["sp_EMPTYTXNTABLES", "sp_LEDGER_MONTHLY", "sp_Ledger", "sp_STOCKREPORT"]);
    }

    private static void AssertSchema(string script, Dictionary<string, string> tables,
        string[]? functions = null, string[]? procedures = null)
    {
        TSqlModel model = Load(script);

        // Errors fail the test, and so does any message mentioning an unresolved reference
        // whatever its type, so a reference to an object absent from the kept batches also fails.
        var faults = model.Validate()
            .Where(m => m.MessageType == DacMessageType.Error || m.Message.Contains("unresolved reference"))
            .Select(m => m.ToString());
        Assert.Empty(faults);

        foreach (var (name, columns) in tables)
        {
            // Tables must be in the dbo schema; a table created under another schema counts as
            // missing.
            TSqlObject? table = model.GetObject(Table.TypeClass, new ObjectIdentifier("dbo", name), DacQueryScopes.UserDefined);
            Assert.True(table != null, $"{script} has no table {name}");
            // Only the last part of each column's name is kept, dropping the schema and table
            // prefixes.
            var present = table!.GetReferenced(Table.Columns).Select(c => c.Name.Parts.Last())
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            // All missing columns of one table are reported together as Table.Column, for example
            // AccMstTax.IGST.
            Assert.Empty(columns.Split(' ').Where(c => !present.Contains(c)).Select(c => $"{name}.{c}"));
        }
        foreach (var name in functions ?? [])
        {
            // Only scalar functions are looked up, so a table-valued function of that name counts
            // as missing.
            Assert.True(model.GetObject(ScalarFunction.TypeClass, new ObjectIdentifier("dbo", name), DacQueryScopes.UserDefined) != null,
                $"{script} has no function {name}");
        }
        foreach (var name in procedures ?? [])
        {
            Assert.True(model.GetObject(Procedure.TypeClass, new ObjectIdentifier("dbo", name), DacQueryScopes.UserDefined) != null,
                $"{script} has no procedure {name}");
        }
    }

    /// <summary>
    /// The schema batches of a sqlcmd script: the CREATE DATABASE, USE and seed batches are not
    /// model objects and are left out.
    /// </summary>
    private static TSqlModel Load(string script)
    {
        var model = new TSqlModel(SqlServerVersion.Sql150, new TSqlModelOptions());
        // Scripts are read from a DB folder under the test output directory, so they must be
        // copied there by the build.
        string text = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DB", script));
        // A batch ends at a line holding only GO; the match is case-sensitive, so a lowercase go
        // line does not split.
        foreach (string batch in Regex.Split(text, @"^\s*GO\s*$", RegexOptions.Multiline))
        {
            // Multiline lets CREATE start any line of the batch, so leading comments are allowed;
            // ALTER batches and other object types such as views are skipped too.
            if (Regex.IsMatch(batch, @"^CREATE (TABLE|FUNCTION|PROCEDURE) ", RegexOptions.Multiline))
            {
                model.AddObjects(batch);
            }
        }
        return model;
    }
}
