/*
 * A singleton holds an employee-entry filter and projection used by the message. The filter keeps
 * only entries that carry an employee, and the projection returns that employee's info.
 */
using System;
using Brarenix.Musketeer.Server.Messages.Protocol825;
using Brarenix.Musketeer.Shared.ACEntities;

namespace App.Access.Employees
{
    internal sealed class EmployeeMessage : BaseAc825ProtocolMessage
    {
        [Serializable]
        private sealed class EmployeeSelectors
        {
            public static readonly EmployeeMessage.EmployeeSelectors SelectorInstance;

            public static Func<global::Employees.EmployeeEntry, bool> EmployeeFilter;

            public static Func<global::Employees.EmployeeEntry, EmployeeInfo> EmployeeInfoSelector;

            static EmployeeSelectors()
            {
                SelectorInstance = new EmployeeMessage.EmployeeSelectors();
            }

            /// <summary>
            /// Pairing this check with SelectEmployee means the projection only sees entries whose
            /// Employee is set, so it never returns null.
            /// </summary>
            internal bool HasEmployee(global::Employees.EmployeeEntry entry) => entry.Employee != null;

            internal EmployeeInfo SelectEmployee(global::Employees.EmployeeEntry entry) => entry.Employee;
        }
    }
}
