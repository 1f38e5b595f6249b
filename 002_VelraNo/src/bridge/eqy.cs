namespace daa
{
    internal partial class eqy
    {
        public static string BOI()
        {
            return ydr[6880] ?? yds(6880, 228666, 36);
        }
        public static string BOi()
        {
            return ydr[6881] ?? yds(6881, 228702, 40);
        }
        public static string BOJ()
        {
            return ydr[6882] ?? yds(6882, 228742, 8);
        }
        public static string BOj()
        {
            return ydr[6883] ?? yds(6883, 228750, 8);
        }
        public static string BOK()
        {
            return ydr[6884] ?? yds(6884, 228758, 167);
        }
        public static string BOk()
        {
            return ydr[6885] ?? yds(6885, 228925, 549);
        }
        public static string BOL()
        {
            return ydr[6886] ?? yds(6886, 229474, 237);
        }
        public static string BOl()
        {
            return ydr[6887] ?? yds(6887, 229711, 302);
        }
        public static string BOM()
        {
            return ydr[6888] ?? yds(6888, 230013, 22);
        }
        public static string BOm()
        {
            return ydr[6889] ?? yds(6889, 230035, 12);
        }
        public static string BON()
        {
            return ydr[6890] ?? yds(6890, 230047, 6);
        }
        public static string BOn()
        {
            return ydr[6891] ?? yds(6891, 230053, 12);
        }
        public static string BOO()
        {
            return ydr[6892] ?? yds(6892, 230065, 462);
        }
        public static string BOo()
        {
            return ydr[6893] ?? yds(6893, 230527, 176);
        }
        public static string BOP()
        {
            return ydr[6894] ?? yds(6894, 230703, 182);
        }
        public static string BOp()
        {
            return ydr[6895] ?? yds(6895, 230885, 237);
        }
        public static string BOQ()
        {
            return ydr[6896] ?? yds(6896, 231122, 12);
        }
        public static string BOq()
        {
            return ydr[6897] ?? yds(6897, 231134, 10);
        }
        public static string BOR()
        {
            return ydr[6898] ?? yds(6898, 231144, 201);
        }
        public static string BOr()
        {
            return ydr[6899] ?? yds(6899, 231345, 161);
        }
        public static string BOS()
        {
            return ydr[6900] ?? yds(6900, 231506, 690);
        }
        public static string BOs()
        {
            return ydr[6901] ?? yds(6901, 232196, 164);
        }
        public static string BOT()
        {
            return ydr[6902] ?? yds(6902, 232360, 34);
        }
        public static string BOt()
        {
            return ydr[6903] ?? yds(6903, 232394, 21);
        }
        public static string BOU()
        {
            return ydr[6904] ?? yds(6904, 232415, 195);
        }
        public static string BOu()
        {
            return ydr[6905] ?? yds(6905, 232610, 162);
        }
        public static string BOV()
        {
            return ydr[6906] ?? yds(6906, 232772, 33);
        }
        public static string BOv()
        {
            return ydr[6907] ?? yds(6907, 232805, 13);
        }
        public static string BOW()
        {
            return ydr[6908] ?? yds(6908, 232818, 204);
        }
        public static string BOw()
        {
            return ydr[6909] ?? yds(6909, 233022, 15);
        }
        public static string BOX()
        {
            return ydr[6910] ?? yds(6910, 233037, 843);
        }
        public static string BOx()
        {
            return ydr[6911] ?? yds(6911, 233880, 8);
        }
        public static string BOY()
        {
            return ydr[6912] ?? yds(6912, 233888, 14);
        }
        public static string BOy()
        {
            return ydr[6913] ?? yds(6913, 233902, 10);
        }
        public static string BOZ()
        {
            return ydr[6914] ?? yds(6914, 233912, 12);
        }
        public static string BOz()
        {
            return ydr[6915] ?? yds(6915, 233924, 13);
        }
        public static string BoA()
        {
            return ydr[6916] ?? yds(6916, 233937, 10);
        }
        public static string Boa()
        {
            return ydr[6917] ?? yds(6917, 233947, 4);
        }
        public static string BoB()
        {
            return ydr[6918] ?? yds(6918, 233951, 7);
        }
        public static string Bob()
        {
            return ydr[6919] ?? yds(6919, 233958, 6);
        }
        public static string BoC()
        {
            return ydr[6920] ?? yds(6920, 233964, 13);
        }
        public static string Boc()
        {
            return ydr[6921] ?? yds(6921, 233977, 963);
        }
        public static string BoD()
        {
            return ydr[6922] ?? yds(6922, 234940, 757);
        }
        public static string Bod()
        {
            return ydr[6923] ?? yds(6923, 235697, 367);
        }
        public static string BoE()
        {
            return ydr[6924] ?? yds(6924, 236064, 273);
        }
        public static string Boe()
        {
            return ydr[6925] ?? yds(6925, 236337, 301);
        }
        public static string BoF()
        {
            return ydr[6926] ?? yds(6926, 236638, 253);
        }
        public static string Bof()
        {
            return ydr[6927] ?? yds(6927, 236891, 464);
        }
        public static string BoG()
        {
            return ydr[6928] ?? yds(6928, 237355, 68);
        }
        public static string Bog()
        {
            return ydr[6929] ?? yds(6929, 237423, 876);
        }
        public static string BoH()
        {
            return ydr[6930] ?? yds(6930, 238299, 1251);
        }
        public static string Boh()
        {
            return ydr[6931] ?? yds(6931, 239550, 1100);
        }
        public static string BoI()
        {
            return ydr[6932] ?? yds(6932, 240650, 304);
        }
        public static string Boi()
        {
            return ydr[6933] ?? yds(6933, 240954, 708);
        }
        public static string BoJ()
        {
            return ydr[6934] ?? yds(6934, 241662, 198);
        }
        public static string Boj()
        {
            return ydr[6935] ?? yds(6935, 241860, 251);
        }
        public static string BoK()
        {
            return ydr[6936] ?? yds(6936, 242111, 12);
        }
        public static string Bok()
        {
            return ydr[6937] ?? yds(6937, 242123, 182);
        }
        public static string BoL()
        {
            return ydr[6938] ?? yds(6938, 242305, 46);
        }
        public static string Bol()
        {
            return ydr[6939] ?? yds(6939, 242351, 25);
        }
        public static string BoM()
        {
            return ydr[6940] ?? yds(6940, 242376, 296);
        }
        public static string Bom()
        {
            return ydr[6941] ?? yds(6941, 242672, 7);
        }
        public static string BoN()
        {
            return ydr[6942] ?? yds(6942, 242679, 84);
        }
        public static string Bon()
        {
            return ydr[6943] ?? yds(6943, 242763, 55);
        }
        public static string BoO()
        {
            return ydr[6944] ?? yds(6944, 242818, 34);
        }
        public static string Boo()
        {
            return ydr[6945] ?? yds(6945, 242852, 21);
        }
        public static string BoP()
        {
            return ydr[6946] ?? yds(6946, 242873, 58);
        }
        public static string Bop()
        {
            return ydr[6947] ?? yds(6947, 242931, 22);
        }
        public static string BoQ()
        {
            return ydr[6948] ?? yds(6948, 242953, 11);
        }
        public static string Boq()
        {
            return ydr[6949] ?? yds(6949, 242964, 10);
        }
        public static string BoR()
        {
            return ydr[6950] ?? yds(6950, 242974, 14);
        }
        public static string Bor()
        {
            return ydr[6951] ?? yds(6951, 242988, 12);
        }
        public static string BoS()
        {
            return ydr[6952] ?? yds(6952, 243000, 7);
        }
        public static string Bos()
        {
            return ydr[6953] ?? yds(6953, 243007, 17);
        }
        public static string BoT()
        {
            return ydr[6954] ?? yds(6954, 243024, 15);
        }
        public static string Bot()
        {
            return ydr[6955] ?? yds(6955, 243039, 4);
        }
        public static string BoU()
        {
            return ydr[6956] ?? yds(6956, 243043, 14);
        }
        public static string Bou()
        {
            return ydr[6957] ?? yds(6957, 243057, 11);
        }
        public static string BoV()
        {
            return ydr[6958] ?? yds(6958, 243068, 10);
        }
        public static string Bov()
        {
            return ydr[6959] ?? yds(6959, 243078, 9);
        }
        public static string BoW()
        {
            return ydr[6960] ?? yds(6960, 243087, 9);
        }
        public static string Bow()
        {
            return ydr[6961] ?? yds(6961, 243096, 39);
        }
        public static string BoX()
        {
            return ydr[6962] ?? yds(6962, 243135, 2127);
        }
        public static string Box()
        {
            return ydr[6963] ?? yds(6963, 245262, 8);
        }
        public static string BoY()
        {
            return ydr[6964] ?? yds(6964, 245270, 12);
        }
        public static string Boy()
        {
            return ydr[6965] ?? yds(6965, 245282, 12);
        }
        public static string BoZ()
        {
            return ydr[6966] ?? yds(6966, 245294, 14);
        }
        public static string Boz()
        {
            return ydr[6967] ?? yds(6967, 245308, 11);
        }
        public static string BPA()
        {
            return ydr[6968] ?? yds(6968, 245319, 15);
        }
        public static string BPa()
        {
            return ydr[6969] ?? yds(6969, 245334, 19);
        }
        public static string BPB()
        {
            return ydr[6970] ?? yds(6970, 245353, 13);
        }
        public static string BPb()
        {
            return ydr[6971] ?? yds(6971, 245366, 9);
        }
        public static string BPC()
        {
            return ydr[6972] ?? yds(6972, 245375, 10);
        }
        public static string BPc()
        {
            return ydr[6973] ?? yds(6973, 245385, 8);
        }
        public static string BPD()
        {
            return ydr[6974] ?? yds(6974, 245393, 6);
        }
        public static string BPd()
        {
            return ydr[6975] ?? yds(6975, 245399, 11);
        }
        public static string BPE()
        {
            return ydr[6976] ?? yds(6976, 245410, 12);
        }
        public static string BPe()
        {
            return ydr[6977] ?? yds(6977, 245422, 15);
        }
        public static string BPF()
        {
            return ydr[6978] ?? yds(6978, 245437, 8);
        }
        public static string BPf()
        {
            return ydr[6979] ?? yds(6979, 245445, 18);
        }
        public static string BPG()
        {
            return ydr[6980] ?? yds(6980, 245463, 16);
        }
        public static string BPg()
        {
            return ydr[6981] ?? yds(6981, 245479, 13);
        }
        public static string BPH()
        {
            return ydr[6982] ?? yds(6982, 245492, 12);
        }
        public static string BPh()
        {
            return ydr[6983] ?? yds(6983, 245504, 10);
        }
        public static string BPI()
        {
            return ydr[6984] ?? yds(6984, 245514, 10);
        }
        public static string BPi()
        {
            return ydr[6985] ?? yds(6985, 245524, 14);
        }
        public static string BPJ()
        {
            return ydr[6986] ?? yds(6986, 245538, 5);
        }
        public static string BPj()
        {
            return ydr[6987] ?? yds(6987, 245543, 15);
        }
        public static string BPK()
        {
            return ydr[6988] ?? yds(6988, 245558, 12);
        }
        public static string BPk()
        {
            return ydr[6989] ?? yds(6989, 245570, 11);
        }
        public static string BPL()
        {
            return ydr[6990] ?? yds(6990, 245581, 10);
        }
        public static string BPl()
        {
            return ydr[6991] ?? yds(6991, 245591, 10);
        }
        public static string BPM()
        {
            return ydr[6992] ?? yds(6992, 245601, 13);
        }
        public static string BPm()
        {
            return ydr[6993] ?? yds(6993, 245614, 13);
        }
        public static string BPN()
        {
            return ydr[6994] ?? yds(6994, 245627, 26);
        }
        public static string BPn()
        {
            return ydr[6995] ?? yds(6995, 245653, 1655);
        }
        public static string BPO()
        {
            return ydr[6996] ?? yds(6996, 247308, 119);
        }
        public static string BPo()
        {
            return ydr[6997] ?? yds(6997, 247427, 165);
        }
        public static string BPP()
        {
            return ydr[6998] ?? yds(6998, 247592, 65);
        }
        public static string BPp()
        {
            return ydr[6999] ?? yds(6999, 247657, 114);
        }
        public static string BPQ()
        {
            return ydr[7000] ?? yds(7000, 247771, 96);
        }
        public static string BPq()
        {
            return ydr[7001] ?? yds(7001, 247867, 140);
        }
        public static string BPR()
        {
            return ydr[7002] ?? yds(7002, 248007, 4);
        }
        public static string BPr()
        {
            return ydr[7003] ?? yds(7003, 248011, 2);
        }
        public static string BPS()
        {
            return ydr[7004] ?? yds(7004, 248013, 4);
        }
        public static string BPs()
        {
            return ydr[7005] ?? yds(7005, 248017, 4);
        }
        public static string BPT()
        {
            return ydr[7006] ?? yds(7006, 248021, 23);
        }
        public static string BPt()
        {
            return ydr[7007] ?? yds(7007, 248044, 2);
        }
        public static string BPU()
        {
            return ydr[7008] ?? yds(7008, 248046, 23);
        }
        public static string BPu()
        {
            return ydr[7009] ?? yds(7009, 248069, 3);
        }
        public static string BPV()
        {
            return ydr[7010] ?? yds(7010, 248072, 20);
        }
        public static string BPv()
        {
            return ydr[7011] ?? yds(7011, 248092, 21);
        }
        public static string BPW()
        {
            return ydr[7012] ?? yds(7012, 248113, 23);
        }
        public static string BPw()
        {
            return ydr[7013] ?? yds(7013, 248136, 26);
        }
        public static string BPX()
        {
            return ydr[7014] ?? yds(7014, 248162, 23);
        }
        public static string BPx()
        {
            return ydr[7015] ?? yds(7015, 248185, 18);
        }
        public static string BPY()
        {
            return ydr[7016] ?? yds(7016, 248203, 18);
        }
        public static string BPy()
        {
            return ydr[7017] ?? yds(7017, 248221, 48);
        }
        public static string BPZ()
        {
            return ydr[7018] ?? yds(7018, 248269, 58);
        }
        public static string BPz()
        {
            return ydr[7019] ?? yds(7019, 248327, 26);
        }
        public static string BpA()
        {
            return ydr[7020] ?? yds(7020, 248353, 3);
        }
        public static string Bpa()
        {
            return ydr[7021] ?? yds(7021, 248356, 21);
        }
        public static string BpB()
        {
            return ydr[7022] ?? yds(7022, 248377, 29);
        }
        public static string Bpb()
        {
            return ydr[7023] ?? yds(7023, 248406, 36);
        }
        public static string BpC()
        {
            return ydr[7024] ?? yds(7024, 248442, 55);
        }
        public static string Bpc()
        {
            return ydr[7025] ?? yds(7025, 248497, 45);
        }
        public static string BpD()
        {
            return ydr[7026] ?? yds(7026, 248542, 51);
        }
        public static string Bpd()
        {
            return ydr[7027] ?? yds(7027, 248593, 13);
        }
        public static string BpE()
        {
            return ydr[7028] ?? yds(7028, 248606, 42);
        }
        public static string Bpe()
        {
            return ydr[7029] ?? yds(7029, 248648, 49);
        }
        public static string BpF()
        {
            return ydr[7030] ?? yds(7030, 248697, 23);
        }
        public static string Bpf()
        {
            return ydr[7031] ?? yds(7031, 248720, 6);
        }
        public static string BpG()
        {
            return ydr[7032] ?? yds(7032, 248726, 12);
        }
        public static string Bpg()
        {
            return ydr[7033] ?? yds(7033, 248738, 86);
        }
        public static string BpH()
        {
            return ydr[7034] ?? yds(7034, 248824, 28);
        }
        public static string Bph()
        {
            return ydr[7035] ?? yds(7035, 248852, 9);
        }
        public static string BpI()
        {
            return ydr[7036] ?? yds(7036, 248861, 54);
        }
        public static string Bpi()
        {
            return ydr[7037] ?? yds(7037, 248915, 31);
        }
        public static string BpJ()
        {
            return ydr[7038] ?? yds(7038, 248946, 3);
        }
        public static string Bpj()
        {
            return ydr[7039] ?? yds(7039, 248949, 16);
        }
        public static string BpK()
        {
            return ydr[7040] ?? yds(7040, 248965, 119);
        }
        public static string Bpk()
        {
            return ydr[7041] ?? yds(7041, 249084, 98);
        }
        public static string BpL()
        {
            return ydr[7042] ?? yds(7042, 249182, 117);
        }
        public static string Bpl()
        {
            return ydr[7043] ?? yds(7043, 249299, 135);
        }
        public static string BpM()
        {
            return ydr[7044] ?? yds(7044, 249434, 95);
        }
        public static string Bpm()
        {
            return ydr[7045] ?? yds(7045, 249529, 133);
        }
        public static string BpN()
        {
            return ydr[7046] ?? yds(7046, 249662, 89);
        }
        public static string Bpn()
        {
            return ydr[7047] ?? yds(7047, 249751, 168);
        }
        public static string BpO()
        {
            return ydr[7048] ?? yds(7048, 249919, 15);
        }
        public static string Bpo()
        {
            return ydr[7049] ?? yds(7049, 249934, 20);
        }
        public static string BpP()
        {
            return ydr[7050] ?? yds(7050, 249954, 10);
        }
        public static string Bpp()
        {
            return ydr[7051] ?? yds(7051, 249964, 114);
        }
        public static string BpQ()
        {
            return ydr[7052] ?? yds(7052, 250078, 15);
        }
        public static string Bpq()
        {
            return ydr[7053] ?? yds(7053, 250093, 11);
        }
        public static string BpR()
        {
            return ydr[7054] ?? yds(7054, 250104, 8);
        }
        public static string Bpr()
        {
            return ydr[7055] ?? yds(7055, 250112, 23);
        }
        public static string BpS()
        {
            return ydr[7056] ?? yds(7056, 250135, 15);
        }
        public static string Bps()
        {
            return ydr[7057] ?? yds(7057, 250150, 10);
        }
        public static string BpT()
        {
            return ydr[7058] ?? yds(7058, 250160, 21);
        }
        public static string Bpt()
        {
            return ydr[7059] ?? yds(7059, 250181, 39);
        }
        public static string BpU()
        {
            return ydr[7060] ?? yds(7060, 250220, 48);
        }
        public static string Bpu()
        {
            return ydr[7061] ?? yds(7061, 250268, 17);
        }
        public static string BpV()
        {
            return ydr[7062] ?? yds(7062, 250285, 23);
        }
        public static string Bpv()
        {
            return ydr[7063] ?? yds(7063, 250308, 55);
        }
        public static string BpW()
        {
            return ydr[7064] ?? yds(7064, 250363, 20);
        }
        public static string Bpw()
        {
            return ydr[7065] ?? yds(7065, 250383, 156);
        }
        public static string BpX()
        {
            return ydr[7066] ?? yds(7066, 250539, 12);
        }
        public static string Bpx()
        {
            return ydr[7067] ?? yds(7067, 250551, 13);
        }
        public static string BpY()
        {
            return ydr[7068] ?? yds(7068, 250564, 1310);
        }
        public static string Bpy()
        {
            return ydr[7069] ?? yds(7069, 251874, 8);
        }
        public static string BpZ()
        {
            return ydr[7070] ?? yds(7070, 251882, 11);
        }
        public static string Bpz()
        {
            return ydr[7071] ?? yds(7071, 251893, 4);
        }
        public static string BQA()
        {
            return ydr[7072] ?? yds(7072, 251897, 13);
        }
        public static string BQa()
        {
            return ydr[7073] ?? yds(7073, 251910, 13);
        }
        public static string BQB()
        {
            return ydr[7074] ?? yds(7074, 251923, 14);
        }
        public static string BQb()
        {
            return ydr[7075] ?? yds(7075, 251937, 10);
        }
        public static string BQC()
        {
            return ydr[7076] ?? yds(7076, 251947, 7);
        }
        public static string BQc()
        {
            return ydr[7077] ?? yds(7077, 251954, 9);
        }
        public static string BQD()
        {
            return ydr[7078] ?? yds(7078, 251963, 10);
        }
        public static string BQd()
        {
            return ydr[7079] ?? yds(7079, 251973, 14);
        }
        public static string BQE()
        {
            return ydr[7080] ?? yds(7080, 251987, 10);
        }
        public static string BQe()
        {
            return ydr[7081] ?? yds(7081, 251997, 11);
        }
        public static string BQF()
        {
            return ydr[7082] ?? yds(7082, 252008, 12);
        }
        public static string BQf()
        {
            return ydr[7083] ?? yds(7083, 252020, 9);
        }
        public static string BQG()
        {
            return ydr[7084] ?? yds(7084, 252029, 9);
        }
        public static string BQg()
        {
            return ydr[7085] ?? yds(7085, 252038, 15);
        }
        public static string BQH()
        {
            return ydr[7086] ?? yds(7086, 252053, 26);
        }
        public static string BQh()
        {
            return ydr[7087] ?? yds(7087, 252079, 13);
        }
        public static string BQI()
        {
            return ydr[7088] ?? yds(7088, 252092, 10);
        }
        public static string BQi()
        {
            return ydr[7089] ?? yds(7089, 252102, 12);
        }
        public static string BQJ()
        {
            return ydr[7090] ?? yds(7090, 252114, 6);
        }
        public static string BQj()
        {
            return ydr[7091] ?? yds(7091, 252120, 11);
        }
        public static string BQK()
        {
            return ydr[7092] ?? yds(7092, 252131, 9);
        }
        public static string BQk()
        {
            return ydr[7093] ?? yds(7093, 252140, 8);
        }
        public static string BQL()
        {
            return ydr[7094] ?? yds(7094, 252148, 9);
        }
        public static string BQl()
        {
            return ydr[7095] ?? yds(7095, 252157, 12);
        }
        public static string BQM()
        {
            return ydr[7096] ?? yds(7096, 252169, 3);
        }
        public static string BQm()
        {
            return ydr[7097] ?? yds(7097, 252172, 7);
        }
        public static string BQN()
        {
            return ydr[7098] ?? yds(7098, 252179, 13);
        }
        public static string BQn()
        {
            return ydr[7099] ?? yds(7099, 252192, 9);
        }
        public static string BQO()
        {
            return ydr[7100] ?? yds(7100, 252201, 10);
        }
        public static string BQo()
        {
            return ydr[7101] ?? yds(7101, 252211, 88);
        }
        public static string BQP()
        {
            return ydr[7102] ?? yds(7102, 252299, 65);
        }
        public static string BQp()
        {
            return ydr[7103] ?? yds(7103, 252364, 49);
        }
        public static string BQQ()
        {
            return ydr[7104] ?? yds(7104, 252413, 83);
        }
        public static string BQq()
        {
            return ydr[7105] ?? yds(7105, 252496, 75);
        }
        public static string BQR()
        {
            return ydr[7106] ?? yds(7106, 252571, 122);
        }
        public static string BQr()
        {
            return ydr[7107] ?? yds(7107, 252693, 128);
        }
        public static string BQS()
        {
            return ydr[7108] ?? yds(7108, 252821, 10);
        }
        public static string BQs()
        {
            return ydr[7109] ?? yds(7109, 252831, 29);
        }
        public static string BQT()
        {
            return ydr[7110] ?? yds(7110, 252860, 272);
        }
        public static string BQt()
        {
            return ydr[7111] ?? yds(7111, 253132, 9);
        }
        public static string BQU()
        {
            return ydr[7112] ?? yds(7112, 253141, 10);
        }
        public static string BQu()
        {
            return ydr[7113] ?? yds(7113, 253151, 15);
        }
        public static string BQV()
        {
            return ydr[7114] ?? yds(7114, 253166, 10);
        }
        public static string BQv()
        {
            return ydr[7115] ?? yds(7115, 253176, 10);
        }
        public static string BQW()
        {
            return ydr[7116] ?? yds(7116, 253186, 89);
        }
        public static string BQw()
        {
            return ydr[7117] ?? yds(7117, 253275, 199);
        }
        public static string BQX()
        {
            return ydr[7118] ?? yds(7118, 253474, 76);
        }
        public static string BQx()
        {
            return ydr[7119] ?? yds(7119, 253550, 13);
        }
        public static string BQY()
        {
            return ydr[7120] ?? yds(7120, 253563, 320);
        }
        public static string BQy()
        {
            return ydr[7121] ?? yds(7121, 253883, 29);
        }
        public static string BQZ()
        {
            return ydr[7122] ?? yds(7122, 253912, 55);
        }
        public static string BQz()
        {
            return ydr[7123] ?? yds(7123, 253967, 57);
        }
        public static string BqA()
        {
            return ydr[7124] ?? yds(7124, 254024, 32);
        }
        public static string Bqa()
        {
            return ydr[7125] ?? yds(7125, 254056, 21);
        }
        public static string BqB()
        {
            return ydr[7126] ?? yds(7126, 254077, 103);
        }
        public static string Bqb()
        {
            return ydr[7127] ?? yds(7127, 254180, 18);
        }
        public static string BqC()
        {
            return ydr[7128] ?? yds(7128, 254198, 15);
        }
        public static string Bqc()
        {
            return ydr[7129] ?? yds(7129, 254213, 19);
        }
        public static string BqD()
        {
            return ydr[7130] ?? yds(7130, 254232, 163);
        }
        public static string Bqd()
        {
            return ydr[7131] ?? yds(7131, 254395, 8);
        }
        public static string BqE()
        {
            return ydr[7132] ?? yds(7132, 254403, 9);
        }
        public static string Bqe()
        {
            return ydr[7133] ?? yds(7133, 254412, 78);
        }
        public static string BqF()
        {
            return ydr[7134] ?? yds(7134, 254490, 14);
        }
        public static string Bqf()
        {
            return ydr[7135] ?? yds(7135, 254504, 9);
        }
        public static string BqG()
        {
            return ydr[7136] ?? yds(7136, 254513, 91);
        }
        public static string Bqg()
        {
            return ydr[7137] ?? yds(7137, 254604, 82);
        }
        public static string BqH()
        {
            return ydr[7138] ?? yds(7138, 254686, 35);
        }
        public static string Bqh()
        {
            return ydr[7139] ?? yds(7139, 254721, 167);
        }
        public static string BqI()
        {
            return ydr[7140] ?? yds(7140, 254888, 19);
        }
        public static string Bqi()
        {
            return ydr[7141] ?? yds(7141, 254907, 10);
        }
        public static string BqJ()
        {
            return ydr[7142] ?? yds(7142, 254917, 127);
        }
        public static string Bqj()
        {
            return ydr[7143] ?? yds(7143, 255044, 212);
        }
        public static string BqK()
        {
            return ydr[7144] ?? yds(7144, 255256, 299);
        }
        public static string Bqk()
        {
            return ydr[7145] ?? yds(7145, 255555, 4);
        }
        public static string BqL()
        {
            return ydr[7146] ?? yds(7146, 255559, 249);
        }
        public static string Bql()
        {
            return ydr[7147] ?? yds(7147, 255808, 16);
        }
        public static string BqM()
        {
            return ydr[7148] ?? yds(7148, 255824, 22);
        }
        public static string Bqm()
        {
            return ydr[7149] ?? yds(7149, 255846, 129);
        }
        public static string BqN()
        {
            return ydr[7150] ?? yds(7150, 255975, 1717);
        }
        public static string Bqn()
        {
            return ydr[7151] ?? yds(7151, 257692, 176);
        }
        public static string BqO()
        {
            return ydr[7152] ?? yds(7152, 257868, 149);
        }
        public static string Bqo()
        {
            return ydr[7153] ?? yds(7153, 258017, 187);
        }
        public static string BqP()
        {
            return ydr[7154] ?? yds(7154, 258204, 137);
        }
        public static string Bqp()
        {
            return ydr[7155] ?? yds(7155, 258341, 14);
        }
        public static string BqQ()
        {
            return ydr[7156] ?? yds(7156, 258355, 6);
        }
        public static string Bqq()
        {
            return ydr[7157] ?? yds(7157, 258361, 35);
        }
        public static string BqR()
        {
            return ydr[7158] ?? yds(7158, 258396, 33);
        }
        public static string Bqr()
        {
            return ydr[7159] ?? yds(7159, 258429, 50);
        }
        public static string BqS()
        {
            return ydr[7160] ?? yds(7160, 258479, 42);
        }
        public static string Bqs()
        {
            return ydr[7161] ?? yds(7161, 258521, 24);
        }
        public static string BqT()
        {
            return ydr[7162] ?? yds(7162, 258545, 161);
        }
        public static string Bqt()
        {
            return ydr[7163] ?? yds(7163, 258706, 1);
        }
        public static string BqU()
        {
            return ydr[7164] ?? yds(7164, 258707, 17);
        }
        public static string Bqu()
        {
            return ydr[7165] ?? yds(7165, 258724, 18);
        }
        public static string BqV()
        {
            return ydr[7166] ?? yds(7166, 258742, 18);
        }
        public static string Bqv()
        {
            return ydr[7167] ?? yds(7167, 258760, 21);
        }
        public static string BqW()
        {
            return ydr[7168] ?? yds(7168, 258781, 26);
        }
        public static string Bqw()
        {
            return ydr[7169] ?? yds(7169, 258807, 37);
        }
        public static string BqX()
        {
            return ydr[7170] ?? yds(7170, 258844, 91);
        }
        public static string Bqx()
        {
            return ydr[7171] ?? yds(7171, 258935, 33);
        }
        public static string BqY()
        {
            return ydr[7172] ?? yds(7172, 258968, 18);
        }
        public static string Bqy()
        {
            return ydr[7173] ?? yds(7173, 258986, 34);
        }
        public static string BqZ()
        {
            return ydr[7174] ?? yds(7174, 259020, 19);
        }
        public static string Bqz()
        {
            return ydr[7175] ?? yds(7175, 259039, 33);
        }
        public static string BRA()
        {
            return ydr[7176] ?? yds(7176, 259072, 13);
        }
        public static string BRa()
        {
            return ydr[7177] ?? yds(7177, 259085, 17);
        }
        public static string BRB()
        {
            return ydr[7178] ?? yds(7178, 259102, 14);
        }
        public static string BRb()
        {
            return ydr[7179] ?? yds(7179, 259116, 18);
        }
        public static string BRC()
        {
            return ydr[7180] ?? yds(7180, 259134, 23);
        }
        public static string BRc()
        {
            return ydr[7181] ?? yds(7181, 259157, 18);
        }
        public static string BRD()
        {
            return ydr[7182] ?? yds(7182, 259175, 15);
        }
        public static string BRd()
        {
            return ydr[7183] ?? yds(7183, 259190, 58);
        }
        public static string BRE()
        {
            return ydr[7184] ?? yds(7184, 259248, 29);
        }
        public static string BRe()
        {
            return ydr[7185] ?? yds(7185, 259277, 22);
        }
        public static string BRF()
        {
            return ydr[7186] ?? yds(7186, 259299, 26);
        }
        public static string BRf()
        {
            return ydr[7187] ?? yds(7187, 259325, 12);
        }
        public static string BRG()
        {
            return ydr[7188] ?? yds(7188, 259337, 21);
        }
        public static string BRg()
        {
            return ydr[7189] ?? yds(7189, 259358, 2);
        }
        public static string BRH()
        {
            return ydr[7190] ?? yds(7190, 259360, 12);
        }
        public static string BRh()
        {
            return ydr[7191] ?? yds(7191, 259372, 23);
        }
        public static string BRI()
        {
            return ydr[7192] ?? yds(7192, 259395, 26);
        }
        public static string BRi()
        {
            return ydr[7193] ?? yds(7193, 259421, 26);
        }
        public static string BRJ()
        {
            return ydr[7194] ?? yds(7194, 259447, 17);
        }
        public static string BRj()
        {
            return ydr[7195] ?? yds(7195, 259464, 26);
        }
        public static string BRK()
        {
            return ydr[7196] ?? yds(7196, 259490, 11);
        }
        public static string BRk()
        {
            return ydr[7197] ?? yds(7197, 259501, 32);
        }
        public static string BRL()
        {
            return ydr[7198] ?? yds(7198, 259533, 29);
        }
        public static string BRl()
        {
            return ydr[7199] ?? yds(7199, 259562, 23);
        }
        public static string BRM()
        {
            return ydr[7200] ?? yds(7200, 259585, 23);
        }
        public static string BRm()
        {
            return ydr[7201] ?? yds(7201, 259608, 20);
        }
        public static string BRN()
        {
            return ydr[7202] ?? yds(7202, 259628, 17);
        }
        public static string BRn()
        {
            return ydr[7203] ?? yds(7203, 259645, 24);
        }
        public static string BRO()
        {
            return ydr[7204] ?? yds(7204, 259669, 22);
        }
        public static string BRo()
        {
            return ydr[7205] ?? yds(7205, 259691, 7);
        }
        public static string BRP()
        {
            return ydr[7206] ?? yds(7206, 259698, 60);
        }
        public static string BRp()
        {
            return ydr[7207] ?? yds(7207, 259758, 31);
        }
        public static string BRQ()
        {
            return ydr[7208] ?? yds(7208, 259789, 43);
        }
        public static string BRq()
        {
            return ydr[7209] ?? yds(7209, 259832, 33);
        }
        public static string BRR()
        {
            return ydr[7210] ?? yds(7210, 259865, 15);
        }
        public static string BRr()
        {
            return ydr[7211] ?? yds(7211, 259880, 32);
        }
        public static string BRS()
        {
            return ydr[7212] ?? yds(7212, 259912, 38);
        }
        public static string BRs()
        {
            return ydr[7213] ?? yds(7213, 259950, 35);
        }
        public static string BRT()
        {
            return ydr[7214] ?? yds(7214, 259985, 10);
        }
        public static string BRt()
        {
            return ydr[7215] ?? yds(7215, 259995, 29);
        }
    }
}
