/*
 * Holds shared settings as plain mutable fields with no logic of its own; strings start as null,
 * bools as false and numbers as zero until assigned, except the last three fields, which get
 * initial values.
 */
using System;

using System.IO.Compression;

namespace SylaRia
{
	internal class Common
	{
		internal string sURL;
		internal string sDomain;
		internal string sUser;
		internal string sPassword;
		internal string sOrgName;
		internal string sOrganization;
        internal string sBusinessUnit;
        internal string sPOS;
        internal string sFTP;
        internal string sFTPUser;
        internal string sFTPPassword;
        internal bool bRound;
        internal bool bQueueProcess;
        internal bool bPrintMessage;
        internal int iTimeout;
        internal decimal dMinSumm;
        internal decimal dMinPercent;
        internal decimal dQueueMinuts;
        internal decimal dUpdateHours;
        internal string sPOSName;
        internal string sPOSAddress;
        internal string sWorkDir;
        internal string sHttpProxy;
        internal int iHttpPort;
        internal string sProxyUser;
        internal string sProxyPassword;
        internal string sProxyDomain;
        internal string sBankFolder;
        internal bool bUseProxy;
		internal decimal dOffPercent;
        /// <summary>
        /// Starts as an empty array rather than null, so callers can read Length or enumerate it
        /// before anything is assigned.
        /// </summary>
        internal Parameter[] param = new Parameter[0];
        /// <summary>
        /// The parameterless System.Version constructor yields version 0.0.
        /// </summary>
        internal Version ver = new Version();
        /// <summary>
        /// Defaults to 58 unless overwritten.
        /// </summary>
        internal int iSlipWidth = 58;
	}
}
