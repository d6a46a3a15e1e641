/*
 * Data contract for a team, identified by its slug and carrying a display name.
 */
using System.Runtime.Serialization;

namespace galreRia.Civil3D.GalreRiaApi.Models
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
