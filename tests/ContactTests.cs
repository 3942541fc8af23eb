/*
 * Checks Contact.Copy against a five-user site and an address book file that each test's
 * constructor rewrites and points CONTACTS_FILE at. Each test fills a store with a workflow
 * context and string variables, runs Copy, and asserts which target variables receive a manager
 * login and which keep their value.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WorkflowActions;
using Quanefen.Workflow.Infrastructure;
using Syvelio.Portal.Workflow.ContactList;
using Xunit;

namespace Syvelio.Portal.Workflow.ContactList.Tests
{
    public class ContactTests
    {
        /// <summary>
        /// ghost appears in the address book but not on the site, and boss has an empty manager
        /// field; both feed the skipped cases.
        /// </summary>
        private static readonly SPWeb s_web = new SPWeb(new SPUserCollection(
            new[] { "alice", "bob", "carol", "boss", "chief" }.Select(login => new SPUser(login))));

        public ContactTests()
        {
            var addressBook = Path.Combine(Path.GetTempPath(), "contact-tests-address-book.txt");
            File.WriteAllLines(addressBook, new[] { "alice;boss", "bob;chief", "carol;chief", "ghost;boss", "boss;" });
            Environment.SetEnvironmentVariable("CONTACTS_FILE", addressBook);
        }

        /// <summary>
        /// namesAndValues must hold name, value pairs. A null initiator gives a context whose
        /// InitiatorUser is null.
        /// </summary>
        private static VariableStore Variables(string initiator, params string[] namesAndValues)
        {
            var variables = new VariableStore();
            variables.Set("__context", new WorkflowContext(s_web, initiator == null ? null : s_web.AllUsers[initiator]));
            for (var i = 0; i < namesAndValues.Length; i += 2)
            {
                variables.Set(namesAndValues[i], namesAndValues[i + 1]);
            }

            return variables;
        }

        [Fact]
        public void EachUserVariableGetsItsManager()
        {
            var variables = Variables(null, "uuu_1_a", "alice", "ppp_1_a", "", "uuu_2_b", "bob", "ppp_2_b", "");

            Contact.Copy(variables);

            Assert.Equal("boss", variables.Get("ppp_1_a"));
            Assert.Equal("chief", variables.Get("ppp_2_b"));
        }

        [Fact]
        public void InitiatorGetsItsManager()
        {
            var variables = Variables("carol", "manager_x", "");

            Contact.Copy(variables);

            Assert.Equal("chief", variables.Get("manager_x"));
        }

        [Fact]
        public void SkippedInputsLeaveTheirVariables()
        {
            // Going by the assertion below, ppp_ keeps its value in four cases: uuu_ is not a
            // string (42 is set next), is empty, names ghost, or names boss. uuu_2_alone has no
            // ppp_ partner, and only the good pair gets boss.
            var variables = Variables(null,
                "uuu_1_type", "alice", "ppp_1_type", "kept",
                "uuu_2_alone", "alice",
                "uuu_3_empty", "", "ppp_3_empty", "kept",
                "uuu_4_ghost", "ghost", "ppp_4_ghost", "kept",
                "uuu_5_top", "boss", "ppp_5_top", "kept",
                "uuu_6_good", "alice", "ppp_6_good", "");
            variables.Set("uuu_1_type", 42);

            Contact.Copy(variables);

            Assert.Equal(new object[] { "kept", "kept", "kept", "kept", "boss" },
                new[] { "ppp_1_type", "ppp_3_empty", "ppp_4_ghost", "ppp_5_top", "ppp_6_good" }.Select(variables.Get));

            // Without a __context variable, even a valid user pair leaves ppp_1_a untouched.
            var withoutContext = new VariableStore();
            withoutContext.Set("uuu_1_a", "alice");
            withoutContext.Set("ppp_1_a", "kept");

            Contact.Copy(withoutContext);

            Assert.Equal("kept", withoutContext.Get("ppp_1_a"));
        }
    }
}
