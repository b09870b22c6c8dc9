// the tests reach internal classes such as ReportMergerDocX (as part does for Module1)
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
