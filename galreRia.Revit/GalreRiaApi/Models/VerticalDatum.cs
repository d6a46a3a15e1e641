namespace galreRia.Revit.GalreRiaApi.Models;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// Vertical datum.
/// </summary>
public enum VerticalDatum
{
    /// <summary>
    /// EGM2008.
    /// </summary>
    [Display(Name = "EGM2008")]
    Egm2008 = 3855,

    /// <summary>
    /// WGS84.
    /// </summary>
    [Display(Name = "WGS84")]
    Wgs84 = 4326,

    /// <summary>
    /// GDA94.
    /// </summary>
    [Display(Name = "GDA94")]
    Gda94 = 4938,

    /// <summary>
    /// OSGM15.
    /// </summary>
    [Display(Name = "OSGM15")]
    Odn = 5701,

    /// <summary>
    /// NAVD88.
    /// </summary>
    [Display(Name = "NAVD88")]
    Navd88 = 5703,

    /// <summary>
    /// CGVD28.
    /// </summary>
    [Display(Name = "CGVD28")]
    Cgvd28 = 5713,

    /// <summary>
    /// EGM96.
    /// </summary>
    [Display(Name = "EGM96")]
    Egm96 = 5773,

    /// <summary>
    /// EGM08REDNAP.
    /// </summary>
    [Display(Name = "EGM08REDNAP")]
    Egm08Rednap = 5782,

    /// <summary>
    /// DVR90.
    /// </summary>
    [Display(Name = "DVR90")]
    Dvr90 = 5799,

    /// <summary>
    /// NN2000.
    /// </summary>
    [Display(Name = "NN2000")]
    Nn2000 = 5941,

    /// <summary>
    /// CGVD2013.
    /// </summary>
    [Display(Name = "CGVD2013")]
    Cgvd2013 = 6647,

    /// <summary>
    /// JGD2011.
    /// </summary>
    [Display(Name = "JGD2011")]
    Jgd2011 = 6695,

    /// <summary>
    /// NZVD2016.
    /// </summary>
    [Display(Name = "NZVD2016")]
    Nzvd2016 = 7839,

    /// <summary>
    /// GDA2020.
    /// </summary>
    [Display(Name = "GDA2020")]
    Gda2020 = 7842,

    /// <summary>
    /// EGM08REDNAPCANARIAS.
    /// </summary>
    [Display(Name = "EGM08REDNAPCANARIAS")]
    Egm08RednapCanarias = 9397,

    /// <summary>
    /// RAF09.
    /// </summary>
    [Display(Name = "RAF09")]
    Raf09 = 10009,

    /// <summary>
    /// RAF18.
    /// </summary>
    [Display(Name = "RAF18")]
    Raf18 = 10018,

    /// <summary>
    /// HBg18.
    /// </summary>
    [Display(Name = "HBG18")]
    HBg18 = 31370,

    /// <summary>
    /// GSD95.
    /// </summary>
    [Display(Name = "GSD95")]
    Gsd95 = 90000,
}
