/*
 * Serialized as "DocumentStandard", it carries the name and description of one standard.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace QPulseRestService.CoreServices.DataContracts.Documents
{
    [DataContract(Name = "DocumentStandard")]
	public class DocumentStandardContract
	{
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Description { get; set; }		
	}
}
