#region namespaces


#endregion

public delegate void LanguageChangedEventHandler(LanguageChangedEventArgs args);
