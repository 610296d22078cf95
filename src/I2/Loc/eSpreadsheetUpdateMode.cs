/*
 * Four update modes from None (0) to AddNewTerms (3); the default is None.
 */
namespace I2.Loc
{
    public enum eSpreadsheetUpdateMode
    {
          None
        , Replace
        , Merge
        , AddNewTerms
    }
}
