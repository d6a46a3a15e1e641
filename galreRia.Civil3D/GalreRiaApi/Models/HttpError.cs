/*
 * Data contract holding a single message string, serialized as Message.
 */
using System.Runtime.Serialization;

namespace galreRia.Civil3D.GalreRiaApi.Models
{
    [DataContract]
    public class HttpError
    {
        [DataMember]
        public string Message { get; set; }
    }
}
