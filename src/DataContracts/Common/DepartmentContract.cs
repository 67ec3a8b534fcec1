/*
 * Data contract carrying one department's description, used in a document's list of related
 * departments.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace QPulseRestService.CoreServices.DataContracts.Common
{
    [DataContract]
	public class DepartmentContract
	{
		[DataMember]
		public string DepartmentDescription { get; set; }
	}
}
