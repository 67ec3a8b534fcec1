/*
 * Serialized as "CopyHolder", it describes one holder of a document copy: copy number, name,
 * department or organisation and comment, with nullable distribution and acknowledgement dates.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace QPulseRestService.CoreServices.DataContracts.Documents
{
	[DataContract(Name = "CopyHolder")]
	public class DocumentCopyHolderContract
	{
		[DataMember]
		public string Number { get; set; }

		[DataMember]
		public string FullName { get; set; }

		[DataMember]
		public string DepartmentOrganisation { get; set; }

		[DataMember]
		public string Comment { get; set; }

		[DataMember]
		public DateTime? DistributionDate { get; set; }

		[DataMember]
		public DateTime? AcknowledgedDate { get; set; }
	}
}
