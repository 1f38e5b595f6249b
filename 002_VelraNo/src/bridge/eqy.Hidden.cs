namespace daa
{
    // Stand-in returning a fixed placeholder for strings that the code hides (the string table's data is not in the tree).
    internal partial class eqy
    {
        // WizardState.SelectedWebServer's default (the package step sets the chosen web server)
        public static string pF() => "?";

        // the diagnostics checks, their sources and DnsModel
        public static string BAh() => "?";
        public static string BPR() => "?";
        public static string Bbo() => "?";
        public static string CSO() => "?";
        public static string CSV() => "?";
        public static string CtA() => "?";
        public static string CtT() => "?";
        public static string Ctp() => "?";
        public static string Da() => "?";
        public static string DbQ() => "?";
        public static string DbR() => "?";
        public static string DbS() => "?";
        public static string DbT() => "?";
        public static string DbU() => "?";
        public static string Dbp() => "?";
        public static string Dbq() => "?";
        public static string Dbr() => "?";
        public static string Dbs() => "?";
        public static string Dbt() => "?";
        public static string Dbu() => "?";
        public static string Mk() => "?";
        public static string aFP() => "?";
        public static string aFR() => "?";
        public static string aGY() => "?";
        public static string aHA() => "?";
        public static string aUr() => "?";
        public static string aWO() => "?";
        public static string aXX() => "?";
        public static string aXY() => "?";
        public static string aXw() => "?";
        public static string aXy() => "?";
        public static string aXz() => "?";
        public static string aYD() => "?";
        public static string aYE() => "?";
        public static string aYP() => "?";
        public static string aYR() => "?";
        public static string aYr() => "?";
        public static string aeN() => "?";
        public static string aeO() => "?";
        public static string aee() => "?";
        public static string aeo() => "?";
        public static string arg() => "?";
        public static string axE() => "?";
        public static string axF() => "?";
        public static string axa() => "?";
        public static string axb() => "?";
        public static string axc() => "?";
        public static string axe() => "?";
        public static string axf() => "?";
        public static string bOo() => "?";
        public static string bRd() => "?";
        public static string bqC() => "?";
        public static string cDZ() => "?";
        public static string cDy() => "?";
        public static string cDz() => "?";
        public static string cdA() => "?";
        public static string cdB() => "?";
        public static string cdC() => "?";
        public static string cdD() => "?";
        public static string cdE() => "?";
        public static string cdF() => "?";
        public static string cdG() => "?";
        public static string cdH() => "?";
        public static string cdI() => "?";
        public static string cdJ() => "?";
        public static string cdK() => "?";
        public static string cdL() => "?";
        public static string cdM() => "?";
        public static string cdN() => "?";
        public static string cdO() => "?";
        public static string cdP() => "?";
        public static string cdQ() => "?";
        public static string cda() => "?";
        public static string cdb() => "?";
        public static string cdc() => "?";
        public static string cdd() => "?";
        public static string cde() => "?";
        public static string cdf() => "?";
        public static string cdg() => "?";
        public static string cdh() => "?";
        public static string cdi() => "?";
        public static string cdj() => "?";
        public static string cdk() => "?";
        public static string cdl() => "?";
        public static string cdm() => "?";
        public static string cdn() => "?";
        public static string cdo() => "?";
        public static string cdp() => "?";
        public static string pG() => "?";
        public static string pf() => "?";
        public static string qL() => "?";
        public static string rL() => "?";
        public static string uM() => "?";
        public static string z() => "?";
    }
}
