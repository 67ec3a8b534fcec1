/*
 * Serialized as "Review", it records one review of a document: when it happened, who did it, the
 * outcome and a comment. Its RevisionID is a string, unlike DocumentContract's integer one.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace QPulseRestService.CoreServices.DataContracts.Documents
{
	[DataContract(Name = "Review")]
	public class DocumentReviewContract
	{
		[DataMember]
		public string RevisionID { get; set; }

		[DataMember]
		public DateTime? ReviewedOn { get; set; }

		[DataMember]
		public string PerformedBy { get; set; }

		[DataMember]
		public string Outcome { get; set; }

		[DataMember]
		public string Comment { get; set; }
	}
}
