/*
 * JSON body of a failed upload; only Message is read.
 */
using System.Runtime.Serialization;

namespace galreRia.Revit.GalreRiaApi.Models
{
    [DataContract]
    public class HttpError
    {
        [DataMember]
        public string Message { get; set; }
    }
}
