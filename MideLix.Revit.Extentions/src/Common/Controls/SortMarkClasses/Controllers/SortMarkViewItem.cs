/*
 * Holds a mark's current and new value with four nullable sort-mark identifiers as settable
 * strings, and formats them for display.
 */
namespace MideLix.Revit.Extentions.Common.Controls.SortMarkClasses.Controllers;

public class SortMarkViewItem
{
    public string? CurrentMark { get; set; }
    public string? NewMark { get; set; }
    public string? SortMarkId { get; set; }

    public string? LastSortMarkId { get; set; }

    public string? CalculatedSortMarkId { get; set; }

    public string? LastCalculatedSortMarkId { get; set; }

    public override string ToString()
    {
        // Null properties interpolate as empty text. The two calculated ids are labelled
        // "Calculated Index" and "Last Calculated Index".
        return
            $"CurrentMark : {CurrentMark}, New Mark : {NewMark}, Sort Mark Id : {SortMarkId}, Last Sort Mark Id : {LastSortMarkId}, Calculated Index : {CalculatedSortMarkId}, Last Calculated Index : {LastCalculatedSortMarkId}";
    }
}
