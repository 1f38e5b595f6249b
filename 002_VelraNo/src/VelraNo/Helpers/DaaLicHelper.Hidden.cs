namespace VelraNo.Helpers
{
    // Stand-in returning a fixed placeholder for strings that the code hides (the string table behind
    // DaaLicHelper.eqy is not in the tree). Called from FrpConfigViewModel.
    internal static class DaaLicHelper
    {
        internal static class eqy
        {
            public static string CSX() => "?";
            public static string Uo() => "?";
            public static string CpH() => "?";
            public static string pW() => "?";
            public static string ps() => "?";
            public static string aYF() => "?";
            public static string pI() => "?";
            public static string Qn() => "?";
            public static string Cpw() => "?";
            public static string CSW() => "?";
            public static string CQj() => "?";
            public static string CSw() => "?";
        }
    }
}
