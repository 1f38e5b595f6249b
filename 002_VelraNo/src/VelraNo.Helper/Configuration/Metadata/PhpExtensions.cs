/*
 * Answers lookups about a fixed catalogue of extension names, each paired with the set of version
 * strings it works with, plus three separate name sets: enabled by default, user controllable, and
 * loadable as Zend extensions. All data sits in static readonly collections filled once when the
 * type initializes, and every method only reads them, so calls can come in any order. The
 * compatibility table is the only source for version questions; the three name sets are checked on
 * their own and know nothing about versions. A caller that needs both answers, such as whether a
 * default extension applies to a given version, must combine the two checks itself.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelraNo.Configuration.Metadata;

/// <summary>
/// PHP extension metadata and version compatibility management
/// </summary>
public static class PhpExtensions
{
    /// <summary>
    /// PHP extension and version compatibility mapping
    /// </summary>
    private static readonly Dictionary<string, HashSet<string>> ExtensionCompatibility = new(StringComparer.OrdinalIgnoreCase)
    {
        [daa.eqy.biT()] = new() { daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.qw()] = new() { daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bit()] = new() { daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.biU()] = new() { daa.eqy.ayF(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.qX()] = new() { daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.ty()] = new() { daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.biu()] = new() { daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU() },
        [daa.eqy.BdB()] = new() { daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.biV()] = new() { daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv() },
        [daa.eqy.biv()] = new() { daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.biW()] = new() { daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.biw()] = new() { daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.Sx()] = new() { daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.biX()] = new() { daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bix()] = new() { daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.Sw()] = new() { daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.arq()] = new() { daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.biY()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.biy()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.biZ()] = new() { daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.biz()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJA()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJa()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJB()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJb()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJC()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJc()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJD()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJd()] = new() { daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.BDK()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJE()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJe()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJF()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJf()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJG()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJg()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJH()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJh()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJI()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJi()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJJ()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJj()] = new() { daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJK()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJk()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJL()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym() },
        [daa.eqy.bJl()] = new() { daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJM()] = new() { daa.eqy.aYW(), daa.eqy.ayC(), daa.eqy.ayd(), daa.eqy.ayF(), daa.eqy.ayg(), daa.eqy.ayI(), daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym() },
        [daa.eqy.bJm()] = new() { daa.eqy.ayj(), daa.eqy.ayL(), daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJN()] = new() { daa.eqy.aym(), daa.eqy.ayO(), daa.eqy.ayp(), daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.bJn()] = new() { daa.eqy.ayR(), daa.eqy.ays(), daa.eqy.ayU(), daa.eqy.ayv(), daa.eqy.ayX() },
        [daa.eqy.tZ()] = new() { daa.eqy.aYW(), daa.eqy.ayC() },
        [daa.eqy.bJO()] = new() { daa.eqy.aYW() }
    };

    /// <summary>
    /// Default enabled extensions
    /// </summary>
    private static readonly HashSet<string> DefaultEnabledExtensions = new()
    {
        daa.eqy.biT(), daa.eqy.qw(), daa.eqy.biU(), daa.eqy.qX(), daa.eqy.biW(), daa.eqy.biw(), daa.eqy.biY(), daa.eqy.biy(), daa.eqy.biZ(), daa.eqy.biz(), daa.eqy.bJA(), daa.eqy.bJa(), daa.eqy.bJB(), daa.eqy.bJb(), daa.eqy.bJC(), daa.eqy.bJc(), daa.eqy.bJD(), daa.eqy.bJd(), daa.eqy.BDK(), daa.eqy.bJE(), daa.eqy.bJe(), daa.eqy.bJF(), daa.eqy.bJf(), daa.eqy.bJG(), daa.eqy.bJg(), daa.eqy.bJH(), daa.eqy.bJh(), daa.eqy.bJI(), daa.eqy.bJi(), daa.eqy.bJJ(), daa.eqy.bJj(), daa.eqy.bJK(), daa.eqy.bJk(), daa.eqy.bJL(), daa.eqy.bJl(), daa.eqy.bJM(), daa.eqy.bJm(), daa.eqy.bJN(), daa.eqy.bJn()
    };

    /// <summary>
    /// User controllable extensions
    /// </summary>
    private static readonly HashSet<string> UserControllableExtensions = new()
    {
        daa.eqy.biT(), daa.eqy.qw(), daa.eqy.bit(), daa.eqy.biU(), daa.eqy.qX(), daa.eqy.ty(), daa.eqy.biu(), daa.eqy.BdB(), daa.eqy.biv(), daa.eqy.biV(), daa.eqy.biX(), daa.eqy.bix(), daa.eqy.Sw(), daa.eqy.Sx(), daa.eqy.arq()
    };

    /// <summary>
    /// Zend extensions (only these can be enabled via zend_extension)
    /// </summary>
    private static readonly HashSet<string> ZendExtensions = new()
    {
        daa.eqy.biu(), daa.eqy.BdB()
    };

    /// <summary>
    /// Check if extension version combination is supported
    /// </summary>
    public static bool IsSupported(string extension, string version)
    {
        // Both conditions must hold, and the second is checked only when the first succeeds: an
        // unknown extension returns false without looking at any version set, and a known
        // extension returns false when its set lacks the version. The extension lookup ignores
        // case because of the dictionary's comparer, but the version match inside the set uses the
        // default exact string comparison. For example, the same name in upper or lower case finds
        // the same entry, but a version spelled differently from the stored string does not match.
        // A null extension makes TryGetValue throw ArgumentNullException, while a null version
        // simply returns false.
        return ExtensionCompatibility.TryGetValue(extension, out var versions) && versions.Contains(version);
    }

    /// <summary>
    /// Check if it's a default enabled extension
    /// </summary>
    public static bool IsDefaultEnabled(string extension)
    {
        // Membership here is an exact, case-sensitive match, because this set uses the default
        // string comparer rather than the ignore-case comparer on the compatibility table. So a
        // name that IsSupported accepts in a different casing can still return false here. The
        // answer does not depend on any version: a true result does not mean the extension is
        // supported for a particular version, so callers pair it with IsSupported. A null argument
        // returns false rather than throwing.
        return DefaultEnabledExtensions.Contains(extension);
    }

    /// <summary>
    /// Check if it's a user controllable extension
    /// </summary>
    public static bool IsUserControllable(string extension)
    {
        // This is an exact, case-sensitive membership test against its own set and says nothing
        // about versions or default state. The set overlaps the default-enabled set for some
        // names, so one extension can be both user controllable and enabled by default, and
        // another can be user controllable without being enabled by default. Each name in the Zend
        // set also appears here and not in the default-enabled set. A null argument returns false.
        return UserControllableExtensions.Contains(extension);
    }

    /// <summary>
    /// Check if it's a Zend extension
    /// </summary>
    public static bool IsZendExtension(string extension)
    {
        // Exact, case-sensitive membership test on a two-member set. Both members are also keys in
        // the compatibility table, so callers can still check version support for them with
        // IsSupported; this method does not. A name that passes IsSupported in a different casing
        // can still fail this check. A null argument returns false.
        return ZendExtensions.Contains(extension);
    }

    /// <summary>
    /// Get all extensions supported for specified version
    /// </summary>
    public static List<string> GetAvailableExtensions(string version)
    {
        // Scans every entry in the compatibility table and keeps the key of each entry whose
        // version set contains the given string exactly, so the cost grows with the number of
        // entries on every call. The result is a new list, and changing it does not touch the
        // stored data. Because the scan compares versions and not names, the key's
        // case-insensitive comparer plays no part here. An unknown or null version yields an empty
        // list rather than an error. The order follows the dictionary's enumeration, so callers
        // should treat it as unordered.
        return ExtensionCompatibility
            .Where(kvp => kvp.Value.Contains(version))
            .Select(kvp => kvp.Key)
            .ToList();
    }

    /// <summary>
    /// Get all extensions
    /// </summary>
    public static List<string> GetAllExtensions()
    {
        // Copies every key of the compatibility table into a new list, so the result covers each
        // name that IsSupported can ever accept, whatever the version, and the caller may change
        // the list freely. Names that appear only in the three separate sets and not as keys would
        // not show up here. Each member of the default, user-controllable and Zend sets is also a
        // key, so this list already covers them all. The order is the dictionary's enumeration
        // order and should not be relied on.
        return ExtensionCompatibility.Keys.ToList();
    }
} 
