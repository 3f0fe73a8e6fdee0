namespace Teigha.DatabaseServices {
    /// <summary>
    /// A block definition of the drawing database, as Utils.CreateIcon takes it.
    /// </summary>
    public class BlockTableRecord {
    }
}
