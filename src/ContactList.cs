/*
 * Fills manager-name workflow variables using the contacts service. Copy takes the workflow
 * context and its site from the variable provider. It scans the provider's variable names for user
 * variables whose names carry a numeric id and pairs each with a manager variable that shares that
 * id. For each pair it resolves the user on the site and writes that user's manager login name
 * into the paired variable. It then writes the workflow initiator's manager into the first
 * variable that starts with the initiator-manager prefix; a problem with one variable is traced
 * and skipped, while exceptions are traced and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WorkflowActions;
using Quanefen.Portal.Lists.ContactsService;
using System.Text.RegularExpressions;

namespace Syvelio.Portal.Workflow.ContactList
{
    public static class Contact
    {
        /// <summary>
        /// Anchored pattern whose group 1 captures the digits between the user prefix and the next
        /// underscore; "uuu_12_author" yields 12, while "uuu_12" or "x_uuu_12_" do not match.
        /// </summary>
        private static readonly string S_USER_PREFIX = @"^uuu_(\d+)_";
        /// <summary>
        /// Format string for the paired manager variable's name prefix; the trailing underscore
        /// keeps id 1 from matching names that start with "ppp_12_".
        /// </summary>
        private static readonly string S_BOSS_PREFIX = "ppp_{0}_";
        /// <summary>
        /// Prefix of the variable that receives the initiator's manager; it is matched with
        /// StartsWith, so only the start of the name counts.
        /// </summary>
        private static readonly string S_INITIATORBOSS_PREFIX = "manager_";
        private static readonly string s_categoryTitle = "External Method Contacts List API";
        /// <summary>
        /// Category under which every trace written by Copy is recorded.
        /// </summary>
        private static readonly SPDiagnosticsCategory s_category = new SPDiagnosticsCategory(s_categoryTitle, TraceSeverity.Monitorable, EventSeverity.Verbose);

        /// <summary>
        /// Expects the provider to expose the workflow context under "__context"; the early returns
        /// for a missing context or site skip the exit trace at the end.
        /// </summary>
        public static void Copy(Quanefen.Workflow.Infrastructure.IVariableProvider variableProvider)
        {
            SPDiagnosticsService.Local.WriteTrace(1U, s_category, TraceSeverity.Monitorable, "Entering external method activity");

            try
            {
                var context = (WorkflowContext)variableProvider.Get("__context");

                if (context == null)
                {
                    SPDiagnosticsService.Local.WriteTrace(1U, s_category, TraceSeverity.Monitorable, "Невозможно получить контекст выполнения рабочего процесса (context == null)");
                    return;
                }

                var web = context.Web;

                if (web == null)
                {
                    SPDiagnosticsService.Local.WriteTrace(1U, s_category, TraceSeverity.Monitorable, "Невозможно получить узел выполнения рабочего процесса (context.web == null)");
                    return;
                }

                var contacts = new ContactsServiceImpl();

                if (contacts == null)
                {
                    SPDiagnosticsService.Local.WriteTrace(1U, s_category, TraceSeverity.Monitorable, "Невозможно подключиться к службе адресной книги (contacts == null)");
                    return;
                }

                // Names is read once and reused both to find user variables and to look up their
                // manager variables.
                var variables = variableProvider.Names;

                var userKeys = variables
                    .Where(varName =>
                        Regex.IsMatch(varName, S_USER_PREFIX, RegexOptions.Compiled | RegexOptions.Singleline));


                foreach (var varName in userKeys)
                {
                    var varType = variableProvider.GetType(varName);

                    // Only string-typed variables are accepted, because the value is later cast to
                    // string and used as a login name.
                    if (varType == null || varType != typeof(string))
                    {
                        var msg = string.Format("Не правильный тип переменной \"{0}\" (\"{1}\")", varName, varType == null ? "неизвестный тип" : varType.FullName);
                        SPDiagnosticsService.Local.WriteTrace(1U, s_category, TraceSeverity.Monitorable, msg);
                        continue;
                    }


                    var id = -1;
                    var match = Regex.Match(varName, S_USER_PREFIX, RegexOptions.Compiled | RegexOptions.Singleline);

                    // A name can match the pattern yet fail to parse, for example a digit run
                    // beyond int range such as "uuu_99999999999_x"; such names are traced and
                    // skipped.
                    if (match.Groups.Count <= 1 || !int.TryParse(match.Groups[1].Value, out id))
                    {
                        var msg = string.Format("Не правильный формат имени переменной \"{0}\"", varName);
                        SPDiagnosticsService.Local.WriteTrace(1U, s_category, TraceSeverity.Monitorable, msg);
                        continue;
                    }

                    // For id 12 the prefix is "ppp_12_", so "ppp_12_approver" qualifies; when
                    // several names share the prefix, only the first in Names order is filled.
                    var bossKey = variables.Where(name => name.StartsWith(string.Format(S_BOSS_PREFIX, id))).FirstOrDefault();

                    if (string.IsNullOrEmpty(bossKey) || !variables.Contains(bossKey))
                    {
                        var msg = string.Format("Отсутствует переменная, определяющая руководителя для переменной пользователя \"{0}\" (\"{1}\")", varName, bossKey);
                        SPDiagnosticsService.Local.WriteTrace(1U, s_category, TraceSeverity.Monitorable, msg);
                        continue;
                    }

                    var bossVarType = variableProvider.GetType(bossKey);

                    if (bossVarType == null || bossVarType != typeof(string))
                    {
                        var msg = string.Format("Не правильный тип переменной руководителя \"{0}\" (\"{1}\")", bossKey, bossVarType == null ? "неизвестныйтип" : bossVarType.FullName);
                        SPDiagnosticsService.Local.WriteTrace(1U, s_category, TraceSeverity.Monitorable, msg);
                        continue;
                    }

                    var userValue = (string)variableProvider.Get(varName);

                    if (string.IsNullOrEmpty(userValue))
                    {
                        var msg = string.Format("Значение переменной \"{0}\" не определено (user value == null)", varName);
                        SPDiagnosticsService.Local.WriteTrace(1U, s_category, TraceSeverity.Monitorable, msg);
                        continue;

                    }

                    // The user variable holds a login name that has to resolve in the site's user
                    // collection before the manager lookup.
                    if (web.AllUsers[userValue] == null)
                    {
                        var msg = string.Format("Пользователь \"{0}\" не существует", userValue);
                        SPDiagnosticsService.Local.WriteTrace(1U, s_category, TraceSeverity.Monitorable, msg);
                        continue;
                    }

                    var user = web.AllUsers[userValue];

                    // The manager comes from the contacts service for the resolved site user, and
                    // its login name is what gets stored in the paired variable.
                    var boss = contacts.GetManagerForUser(user);

                    if (boss == null)
                    {
                        var msg = string.Format("Не удалось определить руководителя для пользователя \"{0}\" (boss == null)", varName);
                        SPDiagnosticsService.Local.WriteTrace(1U, s_category, TraceSeverity.Monitorable, msg);
                        continue;
                    }
                    else
                        variableProvider.Set(bossKey, boss.LoginName);
                }

                // The initiator step runs after the loop, whether or not any user variable was
                // processed.
                var initiator = context.InitiatorUser;

                if (initiator != null)
                {
                    // Only the first variable starting with "manager_" is filled; if none is
                    // present, nothing is set and a trace is written instead.
                    var bossKey = variables.Where(varName => varName.StartsWith(S_INITIATORBOSS_PREFIX)).FirstOrDefault();
                    if (!string.IsNullOrEmpty(bossKey))
                    {
                        var boss = contacts.GetManagerForUser(initiator);
                        if (boss != null)
                        {
                            variableProvider.Set(bossKey, boss.LoginName);
                        }

                        else
                        {
                            var msg = string.Format("Не удалось определить руководителя инициатора рабочего процесса \"{0}\"", initiator.LoginName);
                            SPDiagnosticsService.Local.WriteTrace(1U, s_category, TraceSeverity.Monitorable, msg);
                        }

                    }
                    else
                        SPDiagnosticsService.Local.WriteTrace(1U, s_category, TraceSeverity.Monitorable, "Не удалось определить инициатора рабочего процесса");
                }
                else
                    SPDiagnosticsService.Local.WriteTrace(1U, s_category, TraceSeverity.Monitorable, "Не удалось определить инициатора рабочего процесса");
            }
            catch (Exception ex)
            {
                // Records the message, the stack trace and the inner exception's message, if there
                // is one, then rethrows with throw so the original stack trace stays intact.
                SPDiagnosticsService.Local.WriteTrace(1U, s_category, TraceSeverity.Monitorable,
                    string.Format("{0}. " + Environment.NewLine + "{1}. {2}", ex.Message ?? "no message", ex.StackTrace ?? "no stack trace", ex.InnerException != null ? (ex.InnerException.Message ?? "no inner message") : string.Empty));
                throw;
            }

            SPDiagnosticsService.Local.WriteTrace(1U, s_category, TraceSeverity.Monitorable, "Exiting external method activity");
        }
    }
}
