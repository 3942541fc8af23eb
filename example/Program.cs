/*
 * Reads every login in the CONTACTS_FILE address book into the site's users and stores a workflow
 * context for the initiator named by the first argument. It then sets one string variable per
 * remaining name=value argument, runs Contact.Copy on that store, and prints each named variable's
 * resulting value in argument order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WorkflowActions;
using Quanefen.Workflow.Infrastructure;
using Syvelio.Portal.Workflow.ContactList;

namespace Syvelio.Portal.Workflow.ContactList.Example
{
    // Does the workflow host's part: CONTACTS_FILE=<address book> dotnet run --project example -- <initiator login> <name=value>...
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: CONTACTS_FILE=<address book> dotnet run --project example -- <initiator login> <name=value>...");
                return 1;
            }

            // Both fields of each line become site users, so manager logins also resolve through
            // AllUsers. Blank fields are dropped, and a repeated login keeps one entry.
            var logins = File.ReadLines(Environment.GetEnvironmentVariable("CONTACTS_FILE"))
                .SelectMany(line => line.Split(';'))
                .Select(login => login.Trim())
                .Where(login => login.Length > 0);
            var web = new SPWeb(new SPUserCollection(logins.Select(login => new SPUser(login))));

            var variables = new VariableStore();
            variables.Set("__context", new WorkflowContext(web, web.AllUsers[args[0]]));

            var names = new List<string>();
            foreach (var argument in args.Skip(1))
            {
                // Splitting only at the first '=' keeps any later ones in the value, so 'x=a=b'
                // sets x to 'a=b'. An argument without '=' sets its name to the empty string.
                var pair = argument.Split('=', 2);
                names.Add(pair[0]);
                variables.Set(pair[0], pair.Length == 2 ? pair[1] : string.Empty);
            }

            Contact.Copy(variables);

            foreach (var name in names)
            {
                Console.WriteLine("{0}={1}", name, variables.Get(name));
            }

            return 0;
        }
    }
}
