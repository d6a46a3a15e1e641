namespace galreRia.Navisworks.GalreRiaApi.Models
{
    /// <summary>
    /// Numbers are explicit. default(Result) is Succeeded, not Failed.
    /// </summary>
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
    }
}
