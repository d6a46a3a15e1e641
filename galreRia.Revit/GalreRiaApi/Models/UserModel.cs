/*
 * Signed-in user as returned by the user request. IsCompany and TeamName are computed and carry no
 * DataMember, so they are never read from JSON.
 */
using System.Runtime.Serialization;

namespace galreRia.Revit.GalreRiaApi.Models
{
	[DataContract]
	public class UserModel
	{
		[DataMember]
		public string CompanySlug { get; set; }

		[DataMember]
		public string CompanyName { get; set; }

		[DataMember]
		public TeamModel[] Teams { get; set; }

		[DataMember]
		public bool IsTeam { get; set; }

		public bool IsCompany => !IsTeam;

		public string TeamName => Teams[0].Name ?? "";
	}
}
