namespace GarraLix.Addin
{
    /// <summary>
    /// The kinds of cell content the add-in looks for: tagged publication or subscription cells,
    /// either of them, or plain worksheet data.
    /// </summary>
    public enum CellDataType
    {
        Publication,
        Subscription,
        PublicationOrSubscription,
        ExcelData
    }
}
