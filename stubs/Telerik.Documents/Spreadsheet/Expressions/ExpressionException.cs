// Stand-in for Telerik Document Processing: the error of a formula that cannot be read.
namespace Telerik.Documents.Spreadsheet.Expressions;

/// <summary>The stand-in reads no formulas, so nothing throws this yet; callers catch it.</summary>
public class ExpressionException : Exception
{
}
