namespace galreRia.Revit.GalreRiaApi.Models
{
    /// <summary>
    /// default(Mode) is CreateDataSource, so an unset mode means create.
    /// </summary>
    public enum Mode
    {
        CreateDataSource,

        UpdateDataSource
    }
}
