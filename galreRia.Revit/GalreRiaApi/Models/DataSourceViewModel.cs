/*
 * One data source, either listed by the server or added locally after an upload. Selecting it
 * copies Crs, Datum and IsLocalCrs into the session.
 */
using System.Runtime.Serialization;

namespace galreRia.Revit.GalreRiaApi.Models
{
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
