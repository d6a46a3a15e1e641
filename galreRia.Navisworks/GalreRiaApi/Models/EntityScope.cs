namespace galreRia.Navisworks.GalreRiaApi.Models
{
    /// <summary>
    /// The Display names are the labels users see. The default value is CompanyScope.
    /// </summary>
    public enum EntityScope
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "Anyone in my organization")]
        CompanyScope,
        [System.ComponentModel.DataAnnotations.Display(Name = "My team only")]
        TeamPrivateScope,
        [System.ComponentModel.DataAnnotations.Display(Name = "Shared with other teams")]
        TeamPublicScope
    }
}
