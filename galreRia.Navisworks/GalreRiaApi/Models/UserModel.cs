using System.Runtime.Serialization;

namespace galreRia.Navisworks.GalreRiaApi.Models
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

        /// <summary>
        /// Not a data member and never serialized; always the opposite of IsTeam.
        /// </summary>
        public bool IsCompany => !IsTeam;

        /// <summary>
        /// Only valid in IsTeam is true, as teams contains team in this case
        /// </summary>
        public string TeamName => Teams[0].Name ?? "";
    }
}
