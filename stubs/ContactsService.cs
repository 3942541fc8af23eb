// Stand-in for the portal's address book service (Quanefen.Portal.Lists.ContactsService), which these
// machines lack: the address book is a text file named by CONTACTS_FILE, one line "login;manager login" a user.
using System;
using System.IO;
using Microsoft.SharePoint;

namespace Quanefen.Portal.Lists.ContactsService
{
    public class ContactsServiceImpl
    {
        // The user's manager, or null where the user has no line or the manager field is empty.
        public SPUser GetManagerForUser(SPUser user)
        {
            foreach (var line in File.ReadLines(Environment.GetEnvironmentVariable("CONTACTS_FILE")))
            {
                var fields = line.Split(';');

                if (fields.Length == 2 && string.Equals(fields[0].Trim(), user.LoginName, StringComparison.OrdinalIgnoreCase))
                {
                    var manager = fields[1].Trim();
                    return manager.Length == 0 ? null : new SPUser(manager);
                }
            }

            return null;
        }
    }
}
