namespace DalraDor
{
    /// <summary>
    /// VisualStatusView の入力欄 (children) の並び
    /// </summary>
    public enum VisualStatusType
    {
        Anchor,
        Position,
        Scale,
        Rotate,
    }
}
