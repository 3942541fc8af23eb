// Stand-in for the workflow engine (Quanefen.Workflow.Infrastructure), which these machines lack:
// the variable provider interface it hands to an external method, and its variable store.
using System;
using System.Collections.Generic;

namespace Quanefen.Workflow.Infrastructure
{
    public interface IVariableProvider
    {
        IEnumerable<string> Names { get; }

        Type GetType(string name);

        object Get(string name);

        void Set(string name, object value);
    }

    public class VariableStore : IVariableProvider
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        // A copy, so that it stays safe to enumerate while variables are set.
        public IEnumerable<string> Names
        {
            get { return new List<string>(m_values.Keys); }
        }

        // A variable's type is its value's type: null for an unknown name or a null value.
        public Type GetType(string name)
        {
            var value = Get(name);
            return value == null ? null : value.GetType();
        }

        public object Get(string name)
        {
            object value;
            return m_values.TryGetValue(name, out value) ? value : null;
        }

        public void Set(string name, object value)
        {
            m_values[name] = value;
        }
    }
}
