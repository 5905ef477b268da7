// Stand-in for AvalonEdit: a small working replacement with only the members this project calls.
namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>
    /// Context passed to highlighting brushes; the stand-in carries no data.
    /// </summary>
    public interface ITextRunConstructionContext
    {
    }
}
