/*
 * Detects and repairs mismatches between the certificate settings of enabled websites and the
 * certificate files on disk. A snapshot is built for each site, and CertificateHealthInspector
 * checks the snapshots against the pem directory with File.Exists, returning one repair plan per
 * inconsistent site. A Reissue plan first issues a new ECC-384 private certificate through
 * PkiHelper and records it as a new ssl row; every applied plan then rewrites the site's cert and
 * key paths. HealAsync repairs all sites, sends a refresh message, and can regenerate the web
 * server config. The public HealWebsite repairs a single site.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.ReferenceMessages;
using VelraNo.Services;
using VelraNo.Utils;
using static VelraNo.ConfigHelper.ConfHelper;

namespace VelraNo.Helpers
{
	/// <summary>
	/// Best-effort checks for site, pem, and ssl table consistency.
	/// </summary>
	public static class CertificateHealthService
	{
		/// <summary>
		/// The count of 1 lets one HealAsync run at a time. Later callers wait asynchronously for
		/// it to finish.
		/// </summary>
		private static readonly SemaphoreSlim HealLock = new SemaphoreSlim(1, 1);

		// Usage purpose recorded for re-issued site certificates (as PostInstall records them).
		private const string WebsiteUsage = "website";

		/// <summary>
		/// Resolved to a full path on every access, so the inspector and the PKI helper get the
		/// same absolute base.
		/// </summary>
		private static string CertificateBaseDirectory => Path.GetFullPath(
			Path.Combine(AppSettings.basePath, Constants.kCaBaseDir, Constants.kPemDir));

		/// <summary>
		/// Trims and lower-cases the input, then matches by substring. For example, " Nginx-1.25 "
		/// becomes "nginx-1.25" and matches. "ws" matches only as the whole value, so "wss" returns
		/// false. Null or blank input returns false.
		/// </summary>
		public static bool IsWebServerService(string? serviceTypeOrName)
		{
			if (string.IsNullOrWhiteSpace(serviceTypeOrName))
			{
				return false;
			}

			var normalized = serviceTypeOrName.Trim().ToLowerInvariant();
			return normalized.Contains("apache") ||
				   normalized.Contains("caddy") ||
				   normalized.Contains("nginx") ||
				   normalized == "ws";
		}

		/// <param name="verbose">Log each site's repair plan, not only their number.</param>
		public static async Task<bool> HealAsync(bool regenerateWebServerConfig = true, bool verbose = false)
		{
			// The wait happens before the try, so the finally releases only a lock this call
			// actually holds.
			await HealLock.WaitAsync();
			try
			{
				// Materialized once, so the lookup by Id below finds the same objects the
				// snapshots came from. Healing changes those objects in place.
				var websites = DatabaseHelper.GetAllWebsites()
					.Where(website => website.IsEnabled)
					.ToArray();
				var plans = CertificateHealthInspector.Inspect(
					websites.Select(BuildSnapshot),
					CertificateBaseDirectory,
					File.Exists);
				if (plans.Count == 0)
				{
					return false;
				}

				DebugLog.Log($"Found {plans.Count} site certificate inconsistencies", "CertificateHealthService", "CertificateHealthService");
				if (verbose)
				{
					foreach (var plan in plans)
					{
						DebugLog.Log($"'{plan.Website.Name}': {plan.Action} -> {plan.ExpectedCertPath}", "CertificateHealthService", "CertificateHealthService");
					}
				}
				var configChanged = false;
				foreach (var plan in plans)
				{
					// A plan carries only the snapshot's id, so it is matched back to its model.
					// Plans with no matching model are skipped.
					var website = websites.FirstOrDefault(item =>
						item.Id == plan.Website.WebsiteId);
					if (website is not null && HealWebsite(plan, website, persistToDatabase: true))
					{
						configChanged = true;
					}
				}

				// the Projects list reads the sites again (their new SslId, so that a delete finds the new certificate)
				if (configChanged) WeakReferenceMessenger.Default.Send(new RequestRefreshWebsiteMessage());
				// An empty web server setting falls back to nginx when regenerating the config.
				if (configChanged && regenerateWebServerConfig)
				{
					var webServer = DatabaseHelper.GetSettingValueByName(Constants.kSettingWebServer);
					if (string.IsNullOrEmpty(webServer))
					{
						webServer = Constants.kWebServerNginx;
					}
					await RegenerateWebServerConfig(webServer);
					DebugLog.Log("Website certificate metadata healed; web server config regenerated", "CertificateHealthService", "CertificateHealthService");
				}

				return configChanged;
			}
			catch (Exception ex)
			{
				DebugLog.Log($"Certificate metadata healing failed: {ex.Message}{Environment.NewLine}{ex.StackTrace}",
					"CertificateHealthService", "CertificateHealthService");
				// Any exception returns false, even if some sites were already healed before it
				// was thrown.
				return false;
			}
			finally
			{
				HealLock.Release();
			}
		}

		private static CertificateHealthSnapshot BuildSnapshot(WebsiteNavItemModel website)
		{
			return new CertificateHealthSnapshot(
				website.Id,
				website.Name,
				website.Domains,
				website.IsHttps,
				website.SslMode,
				website.SslCertPath,
				website.SslKeyPath);
		}

		/// <param name="requestRestart">Restart the web server after a repair, so that it serves the repaired files
		/// (false while its config is being written, as ConfHelper does).</param>
		public static bool HealWebsite(WebsiteNavItemModel website, bool persistToDatabase = true, bool requestRestart = true)
		{
			try
			{
				var plans = CertificateHealthInspector.Inspect(
					new[] { BuildSnapshot(website) },
					CertificateBaseDirectory,
					File.Exists);
				if (plans.Count == 0)
				{
					// No plan means the site is already consistent, which counts as success.
					return true;
				}

				var healed = HealWebsite(plans[0], website, persistToDatabase);
				if (healed && requestRestart)
				{
					// The restart result is discarded and not awaited here.
					_ = VelraNo.ServiceProcessManager.ServiceManager.ManageWebServer(Constants.Restart);
				}
				return healed;
			}
			catch (Exception ex)
			{
				DebugLog.Log($"HealWebsite for '{website.Name}' failed: {ex.Message}",
					"CertificateHealthService", "CertificateHealthService");
				return false;
			}
		}

		/// <summary>
		/// Files are provisioned before any path is rewritten, so a failed reissue returns false
		/// with the database and model unchanged. Plans that are not Reissue only point the site at
		/// the expected paths.
		/// </summary>
		private static bool HealWebsite(CertificateRepairPlan plan, WebsiteNavItemModel website,
			bool persistToDatabase = true)
		{
			if (plan.Action == CertificateRepairAction.Reissue &&
				!ProvisionCertificateFiles(plan, website))
			{
				return false;
			}

			// The same converted values go to both the database and the model.
			var storedCert = PathConvertor.Convert(plan.ExpectedCertPath);
			var storedKey = PathConvertor.Convert(plan.ExpectedKeyPath);

			// Without persistence or an Id, only the in-memory model changes.
			if (persistToDatabase && website.Id.HasValue)
			{
				string? sslId = plan.Action == CertificateRepairAction.Reissue
					? RecordGeneratedCertificate(plan, website)
					: website.SslId;
				DatabaseHelper.UpdateWebsiteSslBinding(website.Id.Value, sslId,
					storedCert, storedKey);
				// If no id comes back, the previous SslId is kept on the model.
				website.SslId = sslId ?? website.SslId;
			}
			else
			{
				DebugLog.Log($"HealWebsite: renaissance mode for '{website.Name}', DB update deferred", "CertificateHealthService", "CertificateHealthService");
			}

			website.SslCertPath = storedCert;
			website.SslKeyPath = storedKey;

			DebugLog.Log($"HealWebsite: fixed '{website.Name}' ({plan.Action}) -> {storedCert}", "CertificateHealthService", "CertificateHealthService");
			return true;
		}

		private static bool ProvisionCertificateFiles(CertificateRepairPlan plan, WebsiteNavItemModel website)
		{
			var pki = new PkiHelper(CertificateBaseDirectory);
			// Domains are split on kSeparator. Success needs the PKI call to succeed and both
			// expected files to exist, so a certificate written anywhere else counts as a failure.
			if (!pki.RequestPrivateCert(website.Name,
					new List<string>(website.Domains.Split(Constants.kSeparator)),
					CertificateAlgorithmType.ECC, CertificateKeyLength.ECC384) ||
				!File.Exists(plan.ExpectedCertPath) ||
				!File.Exists(plan.ExpectedKeyPath))
			{
				DebugLog.Log($"HealWebsite: PKI re-issue failed for '{website.Name}' (domains: {website.Domains}), expected: {plan.ExpectedCertPath}", "CertificateHealthService", "CertificateHealthService");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns the new ssl row id as a string. If the generated cert cannot be read, or an
		/// exception occurs, it returns the existing SslId instead.
		/// </summary>
		private static string? RecordGeneratedCertificate(CertificateRepairPlan plan, WebsiteNavItemModel website)
		{
			try
			{
				var info = new PkiHelper(CertificateBaseDirectory)
					.GetCertificateInfo(plan.ExpectedCertPath);
				if (info is null)
				{
					DebugLog.Log($"HealWebsite: could not read generated cert '{website.Name}', keeping SslId", "CertificateHealthService", "CertificateHealthService");
					return website.SslId;
				}

				// The old row is removed only when SslId parses as a positive number. For example,
				// "17" is removed, while "0", "abc" or null are left alone.
				if (long.TryParse(website.SslId, out var oldSslId) && oldSslId > 0)
				{
					DatabaseHelper.RemoveCertification(oldSslId.ToString());
				}

				long sslDatabaseId = DatabaseHelper.AddCertificates(new SslModel
				{
					CommonName = website.Name,
					SerialNumber = info.SerialNumber,
					San = website.Domains,
					Issuer = "Self-Signed",
					IssuedAt = info.IssuedAt,
					ExpiresAt = info.ExpiresAt,
					AlgorithmType = info.AlgorithmType,
					KeyLength = info.KeyLength,
					CertFile = plan.ExpectedCertPath,
					CertKeyFile = plan.ExpectedKeyPath,
					UsagePurpose = WebsiteUsage,
					RequestMethod = CertificateRequestMethod.SelfSigned,
					ManagedBy = CertificateManagedBy.CertMgrSelfSigned,
					CertStatus = info.CertStatus,
				});
				// Links the new ssl row to this website.
				DatabaseHelper.UpdateCertificationHostId(sslDatabaseId, website.Id);
				return sslDatabaseId.ToString();
			}
			catch (Exception ex)
			{
				DebugLog.Log($"HealWebsite: failed to record re-issued cert for '{website.Name}': {ex.Message}", "CertificateHealthService", "CertificateHealthService");
				return website.SslId;
			}
		}
	}
}
