/*
 * Asks the cluster to send SNMP test traps. After the connection check, each record issues
 * SnmpSendTestTraps with no request body and writes the Result of each wrapper in the returned
 * list as a separate object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using PelroTo.Core;
using PelroTo.Core.Objects;
using PelroTo.Element.Api;

namespace PelroTo.Cluster.Test
{
    [Cmdlet(VerbsDiagnostic.Test, "SFSendSnmpTrap")]
    public class TestSFSendSnmpTrap : SFCmdlet
    {
        // Called prior to underlying .NET API invocation
        protected override void BeginProcessing()
        {
            base.BeginProcessing();
            this.CheckConnection(7.0f);
        }

        protected override void ProcessRecord()
        {
            base.ProcessRecord();

            List<SFWrapper<SnmpSendTestTrapsResult>> results = SendRequest<SnmpSendTestTrapsResult>("SnmpSendTestTraps", null, true);

            WriteObject(results.Select(o => o.Result), true);
        }
    }
}
