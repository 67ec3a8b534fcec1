/*
 * Serialized as "Attachment", it describes one file attached to a document revision: its ID,
 * display name, size, extension and path, plus flags for embedded data and index status.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace QPulseRestService.CoreServices.DataContracts.Documents
{
	[DataContract(Name = "Attachment")]
	public class AttachmentContract
	{
		[DataMember]
		public int AttachmentID { get; set; }

		[DataMember]
		public string DisplayFileName { get; set; }

		[DataMember]
		public long FileSize { get; set; }

		[DataMember]
		public string Extension { get; set; }

		[DataMember]
		public string FullPath { get; set; }

		[DataMember]
		public bool IsEmbedded { get; set; }

		[DataMember]
		public bool IsIndex { get; set; }
	}
}
