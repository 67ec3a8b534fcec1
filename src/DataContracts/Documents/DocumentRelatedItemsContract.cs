/*
 * Groups the items linked to a document; here it holds only the departments related to it.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;
using QPulseRestService.CoreServices.DataContracts.Common;

namespace QPulseRestService.CoreServices.DataContracts.Documents
{
    [DataContract]
	public class DocumentRelatedItemsContract
	{
		[DataMember]
		public DepartmentContract[] RelatedDepartments { get; set; }
	}
}
