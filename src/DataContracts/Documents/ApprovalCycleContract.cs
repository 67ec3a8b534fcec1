/*
 * Serialized as "ApprovalCycle", it carries the reason, revision reference and submitter of one
 * approval cycle, together with the approvers notified and responding in it.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;
using QPulseRestService.CoreServices;
using QPulseRestService.CoreServices.DataContracts;
using QPulseRestService.CoreServices.DataContracts.Common;

namespace QPulseRestService.CoreServices.DataContracts.Documents
{
	[DataContract(Name = "ApprovalCycle")]
	public class ApprovalCycleContract
	{
		[DataMember]
		public string ReasonForSubmission { get; set; }

		[DataMember]
		public string RevisionReference { get; set; }

		[DataMember]
		public string Submitter { get; set; }

        /// <summary>
        /// The contract sets no order or length on the approvers, and the array stays null unless
        /// it is set.
        /// </summary>
        [DataMember]
        public DocumentApproverContract[] Approvers { get; set; }
	}
}
