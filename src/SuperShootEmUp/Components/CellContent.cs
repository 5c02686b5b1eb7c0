/*
 * Pairs a GridElement kind with an arbitrary payload object; Empty gives a cell of kind Empty with
 * a null payload, and ToString reports just the kind.
 */
namespace SuperShootEmUp.Components
{
    public class CellContent
    {
        public CellContent(GridElement type, object content)
        {
            Type = type;
            Content = content;
        }

        public GridElement Type { get; set; }
        public object Content { get; set; }

        public static CellContent Empty()
        {
            return new CellContent(GridElement.Empty, null);
        }

        public override string ToString()
        {
            return Type.ToString();
        }
    }
}
