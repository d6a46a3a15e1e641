using System.Runtime.Serialization;

namespace galreRia.Navisworks.GalreRiaApi.Models
{
    /// <summary>
    /// Only DataMember properties serialize. An entry restores the form's EPSG, datum and local CRS
    /// settings when selected.
    /// </summary>
    [DataContract]
    public class DataSourceViewModel
    {
        [DataMember]
        public string Slug { get; set; }

        [DataMember]
        public int? Crs { get; set; }

        [DataMember]
        public VerticalDatum Datum { get; set; }

        [DataMember]
        public bool IsLocalCrs { get; set; }
    }
}
