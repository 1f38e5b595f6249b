namespace daa
{
    // Stand-in returning a fixed placeholder for strings that the code hides (the table's data is not in the tree):
    // the accessors of the files brought in last (converters, VCRedistDependencyData, StartupManager, migrations 012-015).
    internal partial class eqy
    {
        // converters that nothing in the built markup uses (VelraNo/Converters)
        public static string aFY() => "?";
        public static string aFx() => "?";
        public static string aFy() => "?";
        public static string aGX() => "?";
        public static string aGw() => "?";
        public static string aGx() => "?";
        public static string aII() => "?";
        public static string aIf() => "?";
        public static string aWQ() => "?";
        public static string aXU() => "?";
        public static string aXt() => "?";
        public static string aXu() => "?";
        public static string afH() => "?";
        public static string bGY() => "?";
        public static string bGz() => "?";
        public static string bgG() => "?";
        public static string bgH() => "?";
        public static string bgI() => "?";
        public static string bgJ() => "?";
        public static string bgK() => "?";
        public static string bgL() => "?";
        public static string bga() => "?";
        public static string bgf() => "?";
        public static string bgg() => "?";
        public static string bgh() => "?";
        public static string bgi() => "?";
        public static string bgk() => "?";
        public static string mG() => "?";
        public static string mH() => "?";
        public static string mI() => "?";
        public static string mJ() => "?";

        // VCRedistDependencyData (Windows Visual C++ runtime requirements)
        public static string bfI() => "?";
        public static string bfJ() => "?";
        public static string bfi() => "?";
        public static string bfj() => "?";

        // StartupManager (Windows service for launch at startup)
        public static string BUH() => "?";
        public static string BtV() => "?";
        public static string aSJ() => "?";
        public static string cNA() => "?";
        public static string cNL() => "?";
        public static string cNM() => "?";
        public static string cNN() => "?";
        public static string cNO() => "?";
        public static string cNP() => "?";
        public static string cNQ() => "?";
        public static string cNR() => "?";
        public static string cNS() => "?";
        public static string cNT() => "?";
        public static string cNa() => "?";
        public static string cNl() => "?";
        public static string cNm() => "?";
        public static string cNn() => "?";
        public static string cNo() => "?";
        public static string cNp() => "?";
        public static string cNq() => "?";
        public static string cNr() => "?";
        public static string cNs() => "?";
        public static string cNt() => "?";
        public static string cmz() => "?";

        // migrations 012-015 (ui/Migration/Migrations)
        public static string BGE() => "?";
        public static string BGr() => "?";
        public static string BGs() => "?";
        public static string BGt() => "?";
        public static string BGu() => "?";
        public static string BIe() => "?";
        public static string BOd() => "?";
        public static string BbA() => "?";
        public static string BhG() => "?";
        public static string BhH() => "?";
        public static string BhI() => "?";
        public static string BhJ() => "?";
        public static string BhK() => "?";
        public static string BhL() => "?";
        public static string BhM() => "?";
        public static string BhN() => "?";
        public static string BhO() => "?";
        public static string BhP() => "?";
        public static string BhQ() => "?";
        public static string Bhf() => "?";
        public static string Bhg() => "?";
        public static string Bhh() => "?";
        public static string Bhi() => "?";
        public static string Bhj() => "?";
        public static string Bhk() => "?";
        public static string Bhl() => "?";
        public static string Bhm() => "?";
        public static string Bhn() => "?";
        public static string Bho() => "?";
        public static string Bhp() => "?";
        public static string Bhq() => "?";
        public static string Cvd() => "?";
        public static string DeK() => "?";
        public static string DeL() => "?";
        public static string DeM() => "?";
        public static string DeN() => "?";
        public static string DeO() => "?";
        public static string Dej() => "?";
        public static string Dek() => "?";
        public static string Del() => "?";
        public static string Dem() => "?";
        public static string Den() => "?";
        public static string XD() => "?";
        public static string XE() => "?";
        public static string aRd() => "?";
        public static string aUR() => "?";
        public static string aXJ() => "?";
        public static string bES() => "?";
        public static string bET() => "?";
        public static string bEq() => "?";
        public static string bEr() => "?";
        public static string bEs() => "?";
        public static string cKH() => "?";
        public static string cKJ() => "?";
        public static string cKK() => "?";
        public static string cKL() => "?";
        public static string cKM() => "?";
        public static string cKN() => "?";
        public static string cKP() => "?";
        public static string cKQ() => "?";
        public static string cKR() => "?";
        public static string cKS() => "?";
        public static string cKT() => "?";
        public static string cKU() => "?";
        public static string cKV() => "?";
        public static string cKW() => "?";
        public static string cKX() => "?";
        public static string cKY() => "?";
        public static string cKg() => "?";
        public static string cKl() => "?";
        public static string cKo() => "?";
        public static string cKp() => "?";
        public static string cKq() => "?";
        public static string cKr() => "?";
        public static string cKs() => "?";
        public static string cKt() => "?";
        public static string cKu() => "?";
        public static string cKv() => "?";
        public static string cKw() => "?";
        public static string cKx() => "?";
    }
}
