namespace WelvaTra.Revit.Rooms3D
{
    /// <summary>
    /// The kinds of listed items; the values are stored in the model, so they stay fixed.
    /// </summary>
    public enum ItemType
    {
        Invalid = 0,
        Area = 1,
        Room = 2,
        HvacZone = 3,
        MepSystemZone = 4,
        Space = 5
    }
}
