using System.Collections.Generic;
using System.Runtime.Serialization;

namespace galreRia.Navisworks.GalreRiaApi.Models
{
    /// <summary>
    /// Data contract for a source list. Slugs holds full source entries, not just their slugs.
    /// </summary>
    [DataContract]
    public class DataSourcesListModel
    {
        [DataMember]
        public IList<DataSourceViewModel> Slugs { get; set; }
    }
}
