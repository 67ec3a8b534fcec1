/*
 * Serialized as "Approver", it records who was notified in an approval cycle and who responded,
 * with nullable dates so either may be empty.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace QPulseRestService.CoreServices.DataContracts.Documents
{
	[DataContract(Name = "Approver")]
	public class DocumentApproverContract
	{
		[DataMember]
        public string NotifiedPerson { get; set; }

		[DataMember]
        public string RespondedPerson { get; set; }

		[DataMember]
        public DateTime? NotifiedDate { get; set; }

		[DataMember]
        public DateTime? ResponseDate { get; set; }
	}
}
