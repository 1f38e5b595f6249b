namespace daa
{
    // Stand-in returning a fixed placeholder for strings that the code hides (the string table's data is not in the tree).
    internal partial class eqy
    {
        // WizardState.SelectedWebServer's default (the package step sets the chosen web server)
        public static string pF() => "?";
    }
}
