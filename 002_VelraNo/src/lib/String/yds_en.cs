namespace daa;
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
internal class eqy
{
    internal static byte[] data;

    internal static System.String[] cache;

    static string Load(System.Int32 index , System.Int32 offset , System.Int32 length)
    {
        System.String value = System.Text.Encoding.UTF8.GetString(data, offset, length);
        cache[index] = value;
        return value;
    }

    public static string A() {
        return cache[0] ?? Load(0, 0, 29);
    }

    public static string a() {
        return cache[1] ?? Load(1, 29, 55);
    }

    public static string B() {
        return cache[2] ?? Load(2, 84, 72);
    }

    public static string b() {
        return cache[3] ?? Load(3, 156, 124);
    }

    public static string C() {
        return cache[4] ?? Load(4, 280, 144);
    }

    public static string c() {
        return cache[5] ?? Load(5, 424, 5);
    }

    public static string D() {
        return cache[6] ?? Load(6, 429, 18);
    }

    public static string d() {
        return cache[7] ?? Load(7, 447, 8);
    }

    public static string E() {
        return cache[8] ?? Load(8, 455, 9);
    }

    public static string e() {
        return cache[9] ?? Load(9, 464, 13);
    }

    public static string F() {
        return cache[10] ?? Load(10, 477, 10);
    }

    public static string f() {
        return cache[11] ?? Load(11, 487, 13);
    }

    public static string G() {
        return cache[12] ?? Load(12, 500, 10);
    }

    public static string g() {
        return cache[13] ?? Load(13, 510, 11);
    }

    public static string H() {
        return cache[14] ?? Load(14, 521, 7);
    }

    public static string h() {
        return cache[15] ?? Load(15, 528, 11);
    }

    public static string I() {
        return cache[16] ?? Load(16, 539, 12);
    }

    public static string i() {
        return cache[17] ?? Load(17, 551, 21);
    }

    public static string J() {
        return cache[18] ?? Load(18, 572, 27);
    }

    public static string j() {
        return cache[19] ?? Load(19, 599, 10);
    }

    public static string K() {
        return cache[20] ?? Load(20, 609, 12);
    }

    public static string k() {
        return cache[21] ?? Load(21, 621, 13);
    }

    public static string L() {
        return cache[22] ?? Load(22, 634, 21);
    }

    public static string l() {
        return cache[23] ?? Load(23, 655, 13);
    }

    public static string M() {
        return cache[24] ?? Load(24, 668, 22);
    }

    public static string m() {
        return cache[25] ?? Load(25, 690, 15);
    }

    public static string N() {
        return cache[26] ?? Load(26, 705, 15);
    }

    public static string n() {
        return cache[27] ?? Load(27, 720, 4);
    }

    public static string O() {
        return cache[28] ?? Load(28, 724, 3);
    }

    public static string o() {
        return cache[29] ?? Load(29, 727, 13);
    }

    public static string P() {
        return cache[30] ?? Load(30, 740, 14);
    }

    public static string p() {
        return cache[31] ?? Load(31, 754, 16);
    }

    public static string Q() {
        return cache[32] ?? Load(32, 770, 11);
    }

    public static string q() {
        return cache[33] ?? Load(33, 781, 13);
    }

    public static string R() {
        return cache[34] ?? Load(34, 794, 14);
    }

    public static string r() {
        return cache[35] ?? Load(35, 808, 15);
    }

    public static string S() {
        return cache[36] ?? Load(36, 823, 11);
    }

    public static string s() {
        return cache[37] ?? Load(37, 834, 13);
    }

    public static string T() {
        return cache[38] ?? Load(38, 847, 15);
    }

    public static string t() {
        return cache[39] ?? Load(39, 862, 18);
    }

    public static string U() {
        return cache[40] ?? Load(40, 880, 15);
    }

    public static string u() {
        return cache[41] ?? Load(41, 895, 16);
    }

    public static string V() {
        return cache[42] ?? Load(42, 911, 20);
    }

    public static string v() {
        return cache[43] ?? Load(43, 931, 16);
    }

    public static string W() {
        return cache[44] ?? Load(44, 947, 10);
    }

    public static string w() {
        return cache[45] ?? Load(45, 957, 18);
    }

    public static string X() {
        return cache[46] ?? Load(46, 975, 18);
    }

    public static string x() {
        return cache[47] ?? Load(47, 993, 18);
    }

    public static string Y() {
        return cache[48] ?? Load(48, 1011, 10);
    }

    public static string y() {
        return cache[49] ?? Load(49, 1021, 9);
    }

    public static string Z() {
        return cache[50] ?? Load(50, 1030, 8);
    }

    public static string z() {
        return cache[51] ?? Load(51, 1038, 6);
    }

    public static string aA() {
        return cache[52] ?? Load(52, 1044, 13);
    }

    public static string aa() {
        return cache[53] ?? Load(53, 1057, 4);
    }

    public static string aB() {
        return cache[54] ?? Load(54, 1061, 8);
    }

    public static string ab() {
        return cache[55] ?? Load(55, 1069, 11);
    }

    public static string aC() {
        return cache[56] ?? Load(56, 1080, 9);
    }

    public static string ac() {
        return cache[57] ?? Load(57, 1089, 8);
    }

    public static string aD() {
        return cache[58] ?? Load(58, 1097, 20);
    }

    public static string ad() {
        return cache[59] ?? Load(59, 1117, 17);
    }

    public static string aE() {
        return cache[60] ?? Load(60, 1134, 18);
    }

    public static string ae() {
        return cache[61] ?? Load(61, 1152, 11);
    }

    public static string aF() {
        return cache[62] ?? Load(62, 1163, 7);
    }

    public static string af() {
        return cache[63] ?? Load(63, 1170, 10);
    }

    public static string aG() {
        return cache[64] ?? Load(64, 1180, 17);
    }

    public static string ag() {
        return cache[65] ?? Load(65, 1197, 20);
    }

    public static string aH() {
        return cache[66] ?? Load(66, 1217, 11);
    }

    public static string ah() {
        return cache[67] ?? Load(67, 1228, 16);
    }

    public static string aI() {
        return cache[68] ?? Load(68, 1244, 14);
    }

    public static string ai() {
        return cache[69] ?? Load(69, 1258, 21);
    }

    public static string aJ() {
        return cache[70] ?? Load(70, 1279, 24);
    }

    public static string aj() {
        return cache[71] ?? Load(71, 1303, 9);
    }

    public static string aK() {
        return cache[72] ?? Load(72, 1312, 11);
    }

    public static string ak() {
        return cache[73] ?? Load(73, 1323, 11);
    }

    public static string aL() {
        return cache[74] ?? Load(74, 1334, 14);
    }

    public static string al() {
        return cache[75] ?? Load(75, 1348, 13);
    }

    public static string aM() {
        return cache[76] ?? Load(76, 1361, 10);
    }

    public static string am() {
        return cache[77] ?? Load(77, 1371, 25);
    }

    public static string aN() {
        return cache[78] ?? Load(78, 1396, 37);
    }

    public static string an() {
        return cache[79] ?? Load(79, 1433, 35);
    }

    public static string aO() {
        return cache[80] ?? Load(80, 1468, 6);
    }

    public static string ao() {
        return cache[81] ?? Load(81, 1474, 6);
    }

    public static string aP() {
        return cache[82] ?? Load(82, 1480, 7);
    }

    public static string ap() {
        return cache[83] ?? Load(83, 1487, 11);
    }

    public static string aQ() {
        return cache[84] ?? Load(84, 1498, 7);
    }

    public static string aq() {
        return cache[85] ?? Load(85, 1505, 11);
    }

    public static string aR() {
        return cache[86] ?? Load(86, 1516, 8);
    }

    public static string ar() {
        return cache[87] ?? Load(87, 1524, 12);
    }

    public static string aS() {
        return cache[88] ?? Load(88, 1536, 11);
    }

    public static string @as() {
        return cache[89] ?? Load(89, 1547, 13);
    }

    public static string aT() {
        return cache[90] ?? Load(90, 1560, 16);
    }

    public static string at() {
        return cache[91] ?? Load(91, 1576, 12);
    }

    public static string aU() {
        return cache[92] ?? Load(92, 1588, 20);
    }

    public static string au() {
        return cache[93] ?? Load(93, 1608, 20);
    }

    public static string aV() {
        return cache[94] ?? Load(94, 1628, 17);
    }

    public static string av() {
        return cache[95] ?? Load(95, 1645, 31);
    }

    public static string aW() {
        return cache[96] ?? Load(96, 1676, 21);
    }

    public static string aw() {
        return cache[97] ?? Load(97, 1697, 20);
    }

    public static string aX() {
        return cache[98] ?? Load(98, 1717, 18);
    }

    public static string ax() {
        return cache[99] ?? Load(99, 1735, 13);
    }

    public static string aY() {
        return cache[100] ?? Load(100, 1748, 20);
    }

    public static string ay() {
        return cache[101] ?? Load(101, 1768, 21);
    }

    public static string aZ() {
        return cache[102] ?? Load(102, 1789, 18);
    }

    public static string az() {
        return cache[103] ?? Load(103, 1807, 22);
    }

    public static string BA() {
        return cache[104] ?? Load(104, 1829, 11);
    }

    public static string Ba() {
        return cache[105] ?? Load(105, 1840, 28);
    }

    public static string BB() {
        return cache[106] ?? Load(106, 1868, 11);
    }

    public static string Bb() {
        return cache[107] ?? Load(107, 1879, 21);
    }

    public static string BC() {
        return cache[108] ?? Load(108, 1900, 11);
    }

    public static string Bc() {
        return cache[109] ?? Load(109, 1911, 21);
    }

    public static string BD() {
        return cache[110] ?? Load(110, 1932, 18);
    }

    public static string Bd() {
        return cache[111] ?? Load(111, 1950, 13);
    }

    public static string BE() {
        return cache[112] ?? Load(112, 1963, 15);
    }

    public static string Be() {
        return cache[113] ?? Load(113, 1978, 19);
    }

    public static string BF() {
        return cache[114] ?? Load(114, 1997, 19);
    }

    public static string Bf() {
        return cache[115] ?? Load(115, 2016, 21);
    }

    public static string BG() {
        return cache[116] ?? Load(116, 2037, 22);
    }

    public static string Bg() {
        return cache[117] ?? Load(117, 2059, 22);
    }

    public static string BH() {
        return cache[118] ?? Load(118, 2081, 23);
    }

    public static string Bh() {
        return cache[119] ?? Load(119, 2104, 22);
    }

    public static string BI() {
        return cache[120] ?? Load(120, 2126, 18);
    }

    public static string Bi() {
        return cache[121] ?? Load(121, 2144, 21);
    }

    public static string BJ() {
        return cache[122] ?? Load(122, 2165, 22);
    }

    public static string Bj() {
        return cache[123] ?? Load(123, 2187, 18);
    }

    public static string BK() {
        return cache[124] ?? Load(124, 2205, 20);
    }

    public static string Bk() {
        return cache[125] ?? Load(125, 2225, 21);
    }

    public static string BL() {
        return cache[126] ?? Load(126, 2246, 21);
    }

    public static string Bl() {
        return cache[127] ?? Load(127, 2267, 22);
    }

    public static string BM() {
        return cache[128] ?? Load(128, 2289, 21);
    }

    public static string Bm() {
        return cache[129] ?? Load(129, 2310, 20);
    }

    public static string BN() {
        return cache[130] ?? Load(130, 2330, 21);
    }

    public static string Bn() {
        return cache[131] ?? Load(131, 2351, 16);
    }

    public static string BO() {
        return cache[132] ?? Load(132, 2367, 17);
    }

    public static string Bo() {
        return cache[133] ?? Load(133, 2384, 15);
    }

    public static string BP() {
        return cache[134] ?? Load(134, 2399, 13);
    }

    public static string Bp() {
        return cache[135] ?? Load(135, 2412, 23);
    }

    public static string BQ() {
        return cache[136] ?? Load(136, 2435, 14);
    }

    public static string Bq() {
        return cache[137] ?? Load(137, 2449, 22);
    }

    public static string BR() {
        return cache[138] ?? Load(138, 2471, 22);
    }

    public static string Br() {
        return cache[139] ?? Load(139, 2493, 23);
    }

    public static string BS() {
        return cache[140] ?? Load(140, 2516, 23);
    }

    public static string Bs() {
        return cache[141] ?? Load(141, 2539, 23);
    }

    public static string BT() {
        return cache[142] ?? Load(142, 2562, 22);
    }

    public static string Bt() {
        return cache[143] ?? Load(143, 2584, 17);
    }

    public static string BU() {
        return cache[144] ?? Load(144, 2601, 17);
    }

    public static string Bu() {
        return cache[145] ?? Load(145, 2618, 18);
    }

    public static string BV() {
        return cache[146] ?? Load(146, 2636, 19);
    }

    public static string Bv() {
        return cache[147] ?? Load(147, 2655, 15);
    }

    public static string BW() {
        return cache[148] ?? Load(148, 2670, 6);
    }

    public static string Bw() {
        return cache[149] ?? Load(149, 2676, 7);
    }

    public static string BX() {
        return cache[150] ?? Load(150, 2683, 20);
    }

    public static string Bx() {
        return cache[151] ?? Load(151, 2703, 17);
    }

    public static string BY() {
        return cache[152] ?? Load(152, 2720, 11);
    }

    public static string By() {
        return cache[153] ?? Load(153, 2731, 20);
    }

    public static string BZ() {
        return cache[154] ?? Load(154, 2751, 28);
    }

    public static string Bz() {
        return cache[155] ?? Load(155, 2779, 20);
    }

    public static string bA() {
        return cache[156] ?? Load(156, 2799, 25);
    }

    public static string ba() {
        return cache[157] ?? Load(157, 2824, 21);
    }

    public static string bB() {
        return cache[158] ?? Load(158, 2845, 19);
    }

    public static string bb() {
        return cache[159] ?? Load(159, 2864, 17);
    }

    public static string bC() {
        return cache[160] ?? Load(160, 2881, 13);
    }

    public static string bc() {
        return cache[161] ?? Load(161, 2894, 25);
    }

    public static string bD() {
        return cache[162] ?? Load(162, 2919, 13);
    }

    public static string bd() {
        return cache[163] ?? Load(163, 2932, 16);
    }

    public static string bE() {
        return cache[164] ?? Load(164, 2948, 16);
    }

    public static string be() {
        return cache[165] ?? Load(165, 2964, 14);
    }

    public static string bF() {
        return cache[166] ?? Load(166, 2978, 19);
    }

    public static string bf() {
        return cache[167] ?? Load(167, 2997, 20);
    }

    public static string bG() {
        return cache[168] ?? Load(168, 3017, 20);
    }

    public static string bg() {
        return cache[169] ?? Load(169, 3037, 15);
    }

    public static string bH() {
        return cache[170] ?? Load(170, 3052, 14);
    }

    public static string bh() {
        return cache[171] ?? Load(171, 3066, 14);
    }

    public static string bI() {
        return cache[172] ?? Load(172, 3080, 14);
    }

    public static string bi() {
        return cache[173] ?? Load(173, 3094, 17);
    }

    public static string bJ() {
        return cache[174] ?? Load(174, 3111, 15);
    }

    public static string bj() {
        return cache[175] ?? Load(175, 3126, 8);
    }

    public static string bK() {
        return cache[176] ?? Load(176, 3134, 19);
    }

    public static string bk() {
        return cache[177] ?? Load(177, 3153, 12);
    }

    public static string bL() {
        return cache[178] ?? Load(178, 3165, 14);
    }

    public static string bl() {
        return cache[179] ?? Load(179, 3179, 14);
    }

    public static string bM() {
        return cache[180] ?? Load(180, 3193, 15);
    }

    public static string bm() {
        return cache[181] ?? Load(181, 3208, 12);
    }

    public static string bN() {
        return cache[182] ?? Load(182, 3220, 16);
    }

    public static string bn() {
        return cache[183] ?? Load(183, 3236, 8);
    }

    public static string bO() {
        return cache[184] ?? Load(184, 3244, 13);
    }

    public static string bo() {
        return cache[185] ?? Load(185, 3257, 27);
    }

    public static string bP() {
        return cache[186] ?? Load(186, 3284, 12);
    }

    public static string bp() {
        return cache[187] ?? Load(187, 3296, 11);
    }

    public static string bQ() {
        return cache[188] ?? Load(188, 3307, 9);
    }

    public static string bq() {
        return cache[189] ?? Load(189, 3316, 13);
    }

    public static string bR() {
        return cache[190] ?? Load(190, 3329, 9);
    }

    public static string br() {
        return cache[191] ?? Load(191, 3338, 13);
    }

    public static string bS() {
        return cache[192] ?? Load(192, 3351, 10);
    }

    public static string bs() {
        return cache[193] ?? Load(193, 3361, 9);
    }

    public static string bT() {
        return cache[194] ?? Load(194, 3370, 20);
    }

    public static string bt() {
        return cache[195] ?? Load(195, 3390, 17);
    }

    public static string bU() {
        return cache[196] ?? Load(196, 3407, 14);
    }

    public static string bu() {
        return cache[197] ?? Load(197, 3421, 8);
    }

    public static string bV() {
        return cache[198] ?? Load(198, 3429, 19);
    }

    public static string bv() {
        return cache[199] ?? Load(199, 3448, 11);
    }

    public static string bW() {
        return cache[200] ?? Load(200, 3459, 20);
    }

    public static string bw() {
        return cache[201] ?? Load(201, 3479, 14);
    }

    public static string bX() {
        return cache[202] ?? Load(202, 3493, 15);
    }

    public static string bx() {
        return cache[203] ?? Load(203, 3508, 13);
    }

    public static string bY() {
        return cache[204] ?? Load(204, 3521, 14);
    }

    public static string by() {
        return cache[205] ?? Load(205, 3535, 5);
    }

    public static string bZ() {
        return cache[206] ?? Load(206, 3540, 14);
    }

    public static string bz() {
        return cache[207] ?? Load(207, 3554, 11);
    }

    public static string CA() {
        return cache[208] ?? Load(208, 3565, 11);
    }

    public static string Ca() {
        return cache[209] ?? Load(209, 3576, 9);
    }

    public static string CB() {
        return cache[210] ?? Load(210, 3585, 10);
    }

    public static string Cb() {
        return cache[211] ?? Load(211, 3595, 11);
    }

    public static string CC() {
        return cache[212] ?? Load(212, 3606, 15);
    }

    public static string Cc() {
        return cache[213] ?? Load(213, 3621, 8);
    }

    public static string CD() {
        return cache[214] ?? Load(214, 3629, 6);
    }

    public static string Cd() {
        return cache[215] ?? Load(215, 3635, 9);
    }

    public static string CE() {
        return cache[216] ?? Load(216, 3644, 7);
    }

    public static string Ce() {
        return cache[217] ?? Load(217, 3651, 11);
    }

    public static string CF() {
        return cache[218] ?? Load(218, 3662, 7);
    }

    public static string Cf() {
        return cache[219] ?? Load(219, 3669, 11);
    }

    public static string CG() {
        return cache[220] ?? Load(220, 3680, 14);
    }

    public static string Cg() {
        return cache[221] ?? Load(221, 3694, 9);
    }

    public static string CH() {
        return cache[222] ?? Load(222, 3703, 10);
    }

    public static string Ch() {
        return cache[223] ?? Load(223, 3713, 7);
    }

    public static string CI() {
        return cache[224] ?? Load(224, 3720, 18);
    }

    public static string Ci() {
        return cache[225] ?? Load(225, 3738, 9);
    }

    public static string CJ() {
        return cache[226] ?? Load(226, 3747, 17);
    }

    public static string Cj() {
        return cache[227] ?? Load(227, 3764, 9);
    }

    public static string CK() {
        return cache[228] ?? Load(228, 3773, 13);
    }

    public static string Ck() {
        return cache[229] ?? Load(229, 3786, 14);
    }

    public static string CL() {
        return cache[230] ?? Load(230, 3800, 11);
    }

    public static string Cl() {
        return cache[231] ?? Load(231, 3811, 10);
    }

    public static string CM() {
        return cache[232] ?? Load(232, 3821, 25);
    }

    public static string Cm() {
        return cache[233] ?? Load(233, 3846, 16);
    }

    public static string CN() {
        return cache[234] ?? Load(234, 3862, 9);
    }

    public static string Cn() {
        return cache[235] ?? Load(235, 3871, 6);
    }

    public static string CO() {
        return cache[236] ?? Load(236, 3877, 8);
    }

    public static string Co() {
        return cache[237] ?? Load(237, 3885, 14);
    }

    public static string CP() {
        return cache[238] ?? Load(238, 3899, 15);
    }

    public static string Cp() {
        return cache[239] ?? Load(239, 3914, 21);
    }

    public static string CQ() {
        return cache[240] ?? Load(240, 3935, 11);
    }

    public static string Cq() {
        return cache[241] ?? Load(241, 3946, 13);
    }

    public static string CR() {
        return cache[242] ?? Load(242, 3959, 7);
    }

    public static string Cr() {
        return cache[243] ?? Load(243, 3966, 10);
    }

    public static string CS() {
        return cache[244] ?? Load(244, 3976, 10);
    }

    public static string Cs() {
        return cache[245] ?? Load(245, 3986, 10);
    }

    public static string CT() {
        return cache[246] ?? Load(246, 3996, 7);
    }

    public static string Ct() {
        return cache[247] ?? Load(247, 4003, 13);
    }

    public static string CU() {
        return cache[248] ?? Load(248, 4016, 8);
    }

    public static string Cu() {
        return cache[249] ?? Load(249, 4024, 2);
    }

    public static string CV() {
        return cache[250] ?? Load(250, 4026, 11);
    }

    public static string Cv() {
        return cache[251] ?? Load(251, 4037, 8);
    }

    public static string CW() {
        return cache[252] ?? Load(252, 4045, 8);
    }

    public static string Cw() {
        return cache[253] ?? Load(253, 4053, 10);
    }

    public static string CX() {
        return cache[254] ?? Load(254, 4063, 17);
    }

    public static string Cx() {
        return cache[255] ?? Load(255, 4080, 14);
    }

    public static string CY() {
        return cache[256] ?? Load(256, 4094, 7);
    }

    public static string Cy() {
        return cache[257] ?? Load(257, 4101, 3);
    }

    public static string CZ() {
        return cache[258] ?? Load(258, 4104, 5);
    }

    public static string Cz() {
        return cache[259] ?? Load(259, 4109, 13);
    }

    public static string cA() {
        return cache[260] ?? Load(260, 4122, 11);
    }

    public static string ca() {
        return cache[261] ?? Load(261, 4133, 8);
    }

    public static string cB() {
        return cache[262] ?? Load(262, 4141, 12);
    }

    public static string cb() {
        return cache[263] ?? Load(263, 4153, 15);
    }

    public static string cC() {
        return cache[264] ?? Load(264, 4168, 10);
    }

    public static string cc() {
        return cache[265] ?? Load(265, 4178, 12);
    }

    public static string cD() {
        return cache[266] ?? Load(266, 4190, 24);
    }

    public static string cd() {
        return cache[267] ?? Load(267, 4214, 15);
    }

    public static string cE() {
        return cache[268] ?? Load(268, 4229, 17);
    }

    public static string ce() {
        return cache[269] ?? Load(269, 4246, 5);
    }

    public static string cF() {
        return cache[270] ?? Load(270, 4251, 11);
    }

    public static string cf() {
        return cache[271] ?? Load(271, 4262, 10);
    }

    public static string cG() {
        return cache[272] ?? Load(272, 4272, 9);
    }

    public static string cg() {
        return cache[273] ?? Load(273, 4281, 8);
    }

    public static string cH() {
        return cache[274] ?? Load(274, 4289, 12);
    }

    public static string ch() {
        return cache[275] ?? Load(275, 4301, 9);
    }

    public static string cI() {
        return cache[276] ?? Load(276, 4310, 9);
    }

    public static string ci() {
        return cache[277] ?? Load(277, 4319, 8);
    }

    public static string cJ() {
        return cache[278] ?? Load(278, 4327, 9);
    }

    public static string cj() {
        return cache[279] ?? Load(279, 4336, 10);
    }

    public static string cK() {
        return cache[280] ?? Load(280, 4346, 10);
    }

    public static string ck() {
        return cache[281] ?? Load(281, 4356, 7);
    }

    public static string cL() {
        return cache[282] ?? Load(282, 4363, 20);
    }

    public static string cl() {
        return cache[283] ?? Load(283, 4383, 16);
    }

    public static string cM() {
        return cache[284] ?? Load(284, 4399, 14);
    }

    public static string cm() {
        return cache[285] ?? Load(285, 4413, 16);
    }

    public static string cN() {
        return cache[286] ?? Load(286, 4429, 15);
    }

    public static string cn() {
        return cache[287] ?? Load(287, 4444, 15);
    }

    public static string cO() {
        return cache[288] ?? Load(288, 4459, 12);
    }

    public static string co() {
        return cache[289] ?? Load(289, 4471, 11);
    }

    public static string cP() {
        return cache[290] ?? Load(290, 4482, 15);
    }

    public static string cp() {
        return cache[291] ?? Load(291, 4497, 15);
    }

    public static string cQ() {
        return cache[292] ?? Load(292, 4512, 19);
    }

    public static string cq() {
        return cache[293] ?? Load(293, 4531, 18);
    }

    public static string cR() {
        return cache[294] ?? Load(294, 4549, 18);
    }

    public static string cr() {
        return cache[295] ?? Load(295, 4567, 18);
    }

    public static string cS() {
        return cache[296] ?? Load(296, 4585, 20);
    }

    public static string cs() {
        return cache[297] ?? Load(297, 4605, 25);
    }

    public static string cT() {
        return cache[298] ?? Load(298, 4630, 22);
    }

    public static string ct() {
        return cache[299] ?? Load(299, 4652, 14);
    }

    public static string cU() {
        return cache[300] ?? Load(300, 4666, 14);
    }

    public static string cu() {
        return cache[301] ?? Load(301, 4680, 19);
    }

    public static string cV() {
        return cache[302] ?? Load(302, 4699, 19);
    }

    public static string cv() {
        return cache[303] ?? Load(303, 4718, 22);
    }

    public static string cW() {
        return cache[304] ?? Load(304, 4740, 19);
    }

    public static string cw() {
        return cache[305] ?? Load(305, 4759, 11);
    }

    public static string cX() {
        return cache[306] ?? Load(306, 4770, 16);
    }

    public static string cx() {
        return cache[307] ?? Load(307, 4786, 9);
    }

    public static string cY() {
        return cache[308] ?? Load(308, 4795, 7);
    }

    public static string cy() {
        return cache[309] ?? Load(309, 4802, 8);
    }

    public static string cZ() {
        return cache[310] ?? Load(310, 4810, 7);
    }

    public static string cz() {
        return cache[311] ?? Load(311, 4817, 4);
    }

    public static string DA() {
        return cache[312] ?? Load(312, 4821, 6);
    }

    public static string Da() {
        return cache[313] ?? Load(313, 4827, 5);
    }

    public static string DB() {
        return cache[314] ?? Load(314, 4832, 9);
    }

    public static string Db() {
        return cache[315] ?? Load(315, 4841, 2);
    }

    public static string DC() {
        return cache[316] ?? Load(316, 4843, 17);
    }

    public static string Dc() {
        return cache[317] ?? Load(317, 4860, 21);
    }

    public static string DD() {
        return cache[318] ?? Load(318, 4881, 19);
    }

    public static string Dd() {
        return cache[319] ?? Load(319, 4900, 7);
    }

    public static string DE() {
        return cache[320] ?? Load(320, 4907, 11);
    }

    public static string De() {
        return cache[321] ?? Load(321, 4918, 18);
    }

    public static string DF() {
        return cache[322] ?? Load(322, 4936, 13);
    }

    public static string Df() {
        return cache[323] ?? Load(323, 4949, 10);
    }

    public static string DG() {
        return cache[324] ?? Load(324, 4959, 11);
    }

    public static string Dg() {
        return cache[325] ?? Load(325, 4970, 14);
    }

    public static string DH() {
        return cache[326] ?? Load(326, 4984, 7);
    }

    public static string Dh() {
        return cache[327] ?? Load(327, 4991, 12);
    }

    public static string DI() {
        return cache[328] ?? Load(328, 5003, 11);
    }

    public static string Di() {
        return cache[329] ?? Load(329, 5014, 9);
    }

    public static string DJ() {
        return cache[330] ?? Load(330, 5023, 9);
    }

    public static string Dj() {
        return cache[331] ?? Load(331, 5032, 13);
    }

    public static string DK() {
        return cache[332] ?? Load(332, 5045, 10);
    }

    public static string Dk() {
        return cache[333] ?? Load(333, 5055, 13);
    }

    public static string DL() {
        return cache[334] ?? Load(334, 5068, 17);
    }

    public static string Dl() {
        return cache[335] ?? Load(335, 5085, 15);
    }

    public static string DM() {
        return cache[336] ?? Load(336, 5100, 11);
    }

    public static string Dm() {
        return cache[337] ?? Load(337, 5111, 15);
    }

    public static string DN() {
        return cache[338] ?? Load(338, 5126, 13);
    }

    public static string Dn() {
        return cache[339] ?? Load(339, 5139, 13);
    }

    public static string DO() {
        return cache[340] ?? Load(340, 5152, 12);
    }

    public static string Do() {
        return cache[341] ?? Load(341, 5164, 4);
    }

    public static string DP() {
        return cache[342] ?? Load(342, 5168, 16);
    }

    public static string Dp() {
        return cache[343] ?? Load(343, 5184, 6);
    }

    public static string DQ() {
        return cache[344] ?? Load(344, 5190, 12);
    }

    public static string Dq() {
        return cache[345] ?? Load(345, 5202, 21);
    }

    public static string DR() {
        return cache[346] ?? Load(346, 5223, 12);
    }

    public static string Dr() {
        return cache[347] ?? Load(347, 5235, 10);
    }

    public static string DS() {
        return cache[348] ?? Load(348, 5245, 17);
    }

    public static string Ds() {
        return cache[349] ?? Load(349, 5262, 15);
    }

    public static string DT() {
        return cache[350] ?? Load(350, 5277, 12);
    }

    public static string Dt() {
        return cache[351] ?? Load(351, 5289, 15);
    }

    public static string DU() {
        return cache[352] ?? Load(352, 5304, 22);
    }

    public static string Du() {
        return cache[353] ?? Load(353, 5326, 14);
    }

    public static string DV() {
        return cache[354] ?? Load(354, 5340, 10);
    }

    public static string Dv() {
        return cache[355] ?? Load(355, 5350, 19);
    }

    public static string DW() {
        return cache[356] ?? Load(356, 5369, 11);
    }

    public static string Dw() {
        return cache[357] ?? Load(357, 5380, 13);
    }

    public static string DX() {
        return cache[358] ?? Load(358, 5393, 11);
    }

    public static string Dx() {
        return cache[359] ?? Load(359, 5404, 15);
    }

    public static string DY() {
        return cache[360] ?? Load(360, 5419, 9);
    }

    public static string Dy() {
        return cache[361] ?? Load(361, 5428, 11);
    }

    public static string DZ() {
        return cache[362] ?? Load(362, 5439, 16);
    }

    public static string Dz() {
        return cache[363] ?? Load(363, 5455, 21);
    }
}
