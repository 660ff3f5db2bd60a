using System.Management.Automation;
using PelroTo.Core.Objects;

namespace PelroTo.Core.Helpers
{
    public static class PelroToUtilities
    {
        /// <summary>
        /// Which API a cmdlet talks to: the cluster's, a node's own, or either.
        /// </summary>
        public enum SFEndPoint
        {
            Cluster,
            Node,
            Both
        }

        /// <summary>
        /// Reports the error; a terminating one stops the cmdlet by throwing.
        /// </summary>
        public static void HandleError(ErrorRecord record, Cmdlet cmdlet, bool terminating)
        {
            if (terminating)
            {
                cmdlet.ThrowTerminatingError(record);
            }
            cmdlet.WriteError(record);
        }

        /// <summary>
        /// True when the request gave an error, which is then reported as HandleError does.
        /// </summary>
        public static bool HasAPIError(this SFError error, Cmdlet cmdlet, bool terminating)
        {
            if (error == null)
            {
                return false;
            }
            HandleError(new ErrorRecord(error.Exception, error.Name, ErrorCategory.InvalidOperation, null), cmdlet, terminating);
            return true;
        }
    }
}
