namespace FullInspector {

    /// <summary>
    /// Operator when assessing logical operations.
    /// </summary>
    public enum fiLogicalOperator {
        AND,
        OR
    }
}
