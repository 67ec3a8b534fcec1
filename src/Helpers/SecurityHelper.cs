/*
 * Decides whether the current user may run a securable command. Command ID 0 is always allowed.
 * Otherwise the command is looked up in the list from SecurityInfoCollection.GetNISPermissions,
 * and only when it is absent there does the object's HasSecurableCommand decide.
 */
using System.Linq;
using System.Threading;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Collections;
using OblaVo.Bacchus.BusinessObjects.Common;
using OblaVo.Bacchus.Security.Common;
using CSLA.Security;
using System.Runtime.CompilerServices;
using Microsoft.ServiceModel.Web;
using QPulseRestService.CoreServices.Exceptions;

namespace QPulseRestService.CoreServices.Helpers
{
    public static class SecurityHelper
    {
        public static bool IsAllowed(ISecurable objToQuery, SecurableCommandID cmdID)
        {
            if ((int)cmdID == 0)
            {
                return true;
            }

            if (IsAllowedStatic(cmdID))
            {
                return true;
            }

            return objToQuery.HasSecurableCommand(cmdID);
        }

        /// <summary>
        /// Scans the permission list, fetched again on every call, for cmdID. The casts throw
        /// unless the list is an ArrayList of SecurableCommandID and the principal carries a
        /// BacchusIdentity.
        /// </summary>
        private static bool IsAllowedStatic(SecurableCommandID cmdID)
        {
            BacchusIdentity ident = (BacchusIdentity)Thread.CurrentPrincipal.Identity;

            if ((int)cmdID == 0)
            {
                return true;
            }

            SecurableCommandID[] perms = (SecurableCommandID[])((ArrayList)SecurityInfoCollection.GetNISPermissions()).ToArray(typeof(SecurableCommandID));
            foreach (SecurableCommandID cmd in perms)
            {
                if (cmd == cmdID)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
