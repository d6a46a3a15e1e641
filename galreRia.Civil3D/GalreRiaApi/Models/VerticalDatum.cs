/*
 * Enumerates vertical datums, each with an explicit integer value and a Display label. Because the
 * values are fixed rather than positional, casting a member gives the number written beside it,
 * e.g. (int)VerticalDatum.Wgs84 is 4326. Reordering or inserting members leaves existing numbers
 * unchanged. Casting an integer that is not listed here still yields a VerticalDatum, just not a
 * named one.
 */
namespace galreRia.Civil3D.GalreRiaApi.Models
{
    public enum VerticalDatum
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "EGM2008")]
        Egm2008 = 3855,

        [System.ComponentModel.DataAnnotations.Display(Name = "WGS84")]
        Wgs84 = 4326,

        [System.ComponentModel.DataAnnotations.Display(Name = "GDA94")]
        Gda94 = 4938,

        /// <summary>
        /// The label reads OSGM15 while the member is named Odn, so a lookup by label and a lookup
        /// by member name use different strings.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "OSGM15")]
        Odn = 5701,

        [System.ComponentModel.DataAnnotations.Display(Name = "NAVD88")]
        Navd88 = 5703,

        [System.ComponentModel.DataAnnotations.Display(Name = "CGVD28")]
        Cgvd28 = 5713,

        [System.ComponentModel.DataAnnotations.Display(Name = "EGM96")]
        Egm96 = 5773,

        [System.ComponentModel.DataAnnotations.Display(Name = "EGM08REDNAP")]
        Egm08Rednap = 5782,

        [System.ComponentModel.DataAnnotations.Display(Name = "DVR90")]
        Dvr90 = 5799,

        [System.ComponentModel.DataAnnotations.Display(Name = "NN2000")]
        Nn2000 = 5941,

        [System.ComponentModel.DataAnnotations.Display(Name = "CGVD2013")]
        Cgvd2013 = 6647,

        [System.ComponentModel.DataAnnotations.Display(Name = "JGD2011")]
        Jgd2011 = 6695,

        [System.ComponentModel.DataAnnotations.Display(Name = "NZVD2016")]
        Nzvd2016 = 7839,

        [System.ComponentModel.DataAnnotations.Display(Name = "GDA2020")]
        Gda2020 = 7842,

        [System.ComponentModel.DataAnnotations.Display(Name = "EGM08REDNAPCANARIAS")]
        Egm08RednapCanarias = 9397,

        [System.ComponentModel.DataAnnotations.Display(Name = "RAF09")]
        Raf09 = 10009,

        [System.ComponentModel.DataAnnotations.Display(Name = "RAF18")]
        Raf18 = 10018,

        /// <summary>
        /// The label HBG18 differs in case from the member name HBg18, so case-sensitive parsing of
        /// the label will not find this member.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "HBG18")]
        HBg18 = 31370,

        [System.ComponentModel.DataAnnotations.Display(Name = "GSD95")]
        Gsd95= 90000
    }
}
