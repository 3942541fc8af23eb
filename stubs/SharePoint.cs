// Stand-in for SharePoint (Microsoft.SharePoint), which these machines lack: only the members that
// src/ContactList.cs calls, plus what a host needs to make the site's users, its web and the workflow context.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPUser
    {
        public SPUser(string loginName)
        {
            LoginName = loginName;
        }

        public string LoginName { get; private set; }
    }

    public class SPUserCollection
    {
        private readonly Dictionary<string, SPUser> m_users = new Dictionary<string, SPUser>(StringComparer.OrdinalIgnoreCase);

        public SPUserCollection(IEnumerable<SPUser> users)
        {
            foreach (var user in users)
            {
                m_users[user.LoginName] = user;
            }
        }

        // The site's user with this login, or null where the site has no such user.
        public SPUser this[string loginName]
        {
            get
            {
                SPUser user;
                // A login the site lacks gives null in this stub, unlike SharePoint, which throws.
                return m_users.TryGetValue(loginName, out user) ? user : null;
            }
        }
    }

    public class SPWeb
    {
        public SPWeb(SPUserCollection allUsers)
        {
            AllUsers = allUsers;
        }

        public SPUserCollection AllUsers { get; private set; }
    }
}

namespace Microsoft.SharePoint.WorkflowActions
{
    public class WorkflowContext
    {
        public WorkflowContext(SPWeb web, SPUser initiatorUser)
        {
            Web = web;
            InitiatorUser = initiatorUser;
        }

        public SPWeb Web { get; private set; }

        public SPUser InitiatorUser { get; private set; }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public enum TraceSeverity
    {
        Monitorable
    }

    public enum EventSeverity
    {
        Verbose
    }

    public class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, TraceSeverity traceSeverity, EventSeverity eventSeverity)
        {
            // The severities are ignored here, whereas SharePoint keeps them on the category.
            Name = name;
        }

        public string Name { get; private set; }
    }

    // The diagnostics log: each trace is one line on standard error.
    public class SPDiagnosticsService
    {
        private static readonly SPDiagnosticsService s_local = new SPDiagnosticsService();

        public static SPDiagnosticsService Local
        {
            get { return s_local; }
        }

        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string message)
        {
            Console.Error.WriteLine("{0}: {1}", category.Name, message);
        }
    }
}
