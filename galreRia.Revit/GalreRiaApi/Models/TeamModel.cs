/*
 * One of the user's teams; its Slug is sent as teamSlug on upload.
 */
using System.Runtime.Serialization;

namespace galreRia.Revit.GalreRiaApi.Models
{
	[DataContract]
	public class TeamModel
	{
		[DataMember]
		public string Slug { get; set; }

		[DataMember]
		public string Name { get; set; }
	}
}
