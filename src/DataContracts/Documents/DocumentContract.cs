/*
 * Serialized as "Document", it is the main payload for one document revision. It holds
 * identifiers, number, status, owner, author, title and keywords, and five user-defined fields.
 * Each user-defined field pairs an ID with a description, and the fifth pairs a person ID with a
 * name. It also nests arrays of copy holders, reviews and attachments, the last approval cycle and
 * the related items.
 */
using System;
using System.Runtime.Serialization;
using QPulseRestService.CoreServices.DataContracts.Documents;
using System.Xml.Serialization;

namespace QPulseRestService.CoreServices.DataContracts.Documents
{
	[DataContract(Name = "Document")]
	public class DocumentContract
	{
		[DataMember]
		public int DocumentID { get; set; }

		[DataMember]
		public int RevisionID { get; set; }

		/// <summary>
		/// This is a public field, not a property, and DataContractSerializer serializes it the
		/// same way as the marked properties.
		/// </summary>
		[DataMember]
		public string DocumentType;

		[DataMember]
		public int DocumentTypeID;

		[DataMember]
		public string DocumentNumber { get; set; }

		[DataMember]
		public string RevisionNumber { get; set; }

		[DataMember]
		public string DocumentStatus { get; set; }

		[DataMember]
		public string Owner { get; set; }

		[DataMember]
		public int OwnerID { get; set; }

		/// <summary>
		/// AuthorID is nullable, unlike OwnerID, so a missing author can be sent as null while an
		/// unset owner ID goes out as zero.
		/// </summary>
		[DataMember]
		public int? AuthorID { get; set; }

		[DataMember]
		public string Author { get; set; }

		[DataMember]
		public string Keywords { get; set; }

		[DataMember]
		public string Title { get; set; }

		[DataMember]
		public DateTime? ReviewDate { get; set; }

		[DataMember]
		public int UserDefinedField1ID { get; set; }

		[DataMember]
		public string UserDefinedField1Description { get; set; }

		[DataMember]
		public int UserDefinedField2ID { get; set; }

		[DataMember]
		public string UserDefinedField2Description { get; set; }

		[DataMember]
		public int UserDefinedField3ID { get; set; }

		[DataMember]
		public string UserDefinedField3Description { get; set; }

		[DataMember]
		public int UserDefinedField4ID { get; set; }

		[DataMember]
		public string UserDefinedField4Description { get; set; }

		[DataMember]
		public int UserDefinedField5PersonID { get; set; }

		[DataMember]
		public string UserDefinedField5PersonName { get; set; }		

		/// <summary>
		/// These explicit Name values equal the property names, so the element names on the wire
		/// stay fixed even if a property is renamed.
		/// </summary>
		[DataMember(Name="CopyHolders")]
        public DocumentCopyHolderContract[] CopyHolders { get; set; }

		[DataMember(Name="Reviews")]
        public DocumentReviewContract[] Reviews { get; set; }

		[DataMember(Name="LastApprovalCycle")]
        public ApprovalCycleContract LastApprovalCycle { get; set; }

		[DataMember(Name="RelatedItems")]
        public DocumentRelatedItemsContract RelatedItems { get; set; }

		[DataMember(Name="Attachments")]
        public AttachmentContract[] Attachments { get; set; }
	}
}
