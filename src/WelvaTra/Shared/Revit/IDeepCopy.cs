namespace WelvaTra.Shared.Revit
{
    /// <summary>
    /// A copy that shares no mutable child objects with the original.
    /// </summary>
    public interface IDeepCopy<out T>
    {
        T DeepCopy();
    }
}
