/*
 * Event arguments that carry the previous MageAppUILang, together with a matching handler
 * delegate.
 */
#region namespaces


#endregion

public delegate void LanguageChangedEventHandler(LanguageChangedEventArgs args);

public class LanguageChangedEventArgs : System.EventArgs
{
    public MageAppUILang PreviousLanguage;
}
