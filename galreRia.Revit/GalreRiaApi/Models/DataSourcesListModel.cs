/*
 * Response of the sources request; Slugs holds full data source entries, not bare strings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace galreRia.Revit.GalreRiaApi.Models
{
	[DataContract]
	public class DataSourcesListModel
	{
		[DataMember]
		public IList<DataSourceViewModel> Slugs { get; set; }
	}
}
