/*
 * Folds boolean members of an object, read through reflection, into one value with AND or OR.
 * ComputeValue starts from the operator's identity value (true for AND, false for OR) and combines
 * each named member in turn. An empty name list therefore gives true for AND and false for OR. Any
 * other operator value throws NotImplementedException in both helpers.
 */
using FullInspector.Internal;
using System;

namespace FullInspector {
    public static class fiLogicalOperatorSupport {
        public static bool ComputeValue(fiLogicalOperator op, string[] memberNames, object element) {
            bool result = GetInitialValue(op);
            for (int i = 0; i < memberNames.Length; ++i) {
                string memberName = memberNames[i];

                bool val = fiRuntimeReflectionUtility.GetBooleanReflectedMember(element.GetType(), element, memberName, true);
                result = Combine(op, result, val);
            }
            return result;
        }

        private static bool GetInitialValue(fiLogicalOperator op) {
            switch (op) {
                case fiLogicalOperator.AND:
                    return true;
                case fiLogicalOperator.OR:
                    return false;
            }

            throw new NotImplementedException();
        }

        private static bool Combine(fiLogicalOperator op, bool a, bool b) {
            switch (op) {
                case fiLogicalOperator.AND:
                    return a && b;
                case fiLogicalOperator.OR:
                    return a || b;
            }

            throw new NotImplementedException();
        }
    }
}
