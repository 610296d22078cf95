// Part of the Unity engine stand-in: lets the test assembly (and only it) reach internal members such as UnityPurchasing.MarkOwned.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
