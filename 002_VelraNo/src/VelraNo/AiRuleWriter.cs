using System.IO;
using System.Text;

namespace VelraNo.Services;

/// <summary>
/// 把 VelraNo 的 MCP 使用说明写进 AI 客户端读取的规则文件，让模型在工作区里
/// 默认就会去调 VelraNo MCP 工具。Cursor 与 VS Code 使用独立的规则文件；Codex 与 Claude
/// 在 AGENTS.md/CLAUDE.md 中只托管一个以哨兵行界定的区块，不触碰用户自己的内容。
/// 改写或删除前先把原文件复制为同目录的备份。Codex 与 Claude 还支持用户级全局规则。
/// </summary>
public sealed class AiRuleWriter
{
    public const string BeginMarker = "<!-- BEGIN VELRANO MCP -->";
    public const string EndMarker = "<!-- END VELRANO MCP -->";
    private const string CursorRuleBody = """
        VelraNo is the local development environment manager for this machine. It manages local websites, domains, TLS certificates, web servers, language runtimes, databases, caches, queues, object storage, mail testing, AI services, logs, ports, packages, and backups.

        Use VelraNo MCP whenever a task involves VelraNo-managed infrastructure, including:
        - local websites, domains, hosts entries, reverse proxies, redirects, and HTTPS/TLS
        - web servers and runtimes such as Caddy, Nginx, Apache, PHP, Node.js, Python, Go, and Java
        - databases and data services such as MySQL, MariaDB, PostgreSQL, MongoDB, Redis, Memcached, Meilisearch, Typesense, and Ollama
        - service status, logs, package versions, configuration files, port conflicts, certificates, backups, and diagnostics

        Before changing application code for a suspected local environment issue, inspect the VelraNo state through MCP tools first. Do not guess about local services, ports, certificates, domains, or database state when VelraNo MCP can read the actual environment.

        For write or destructive tools, confirm intent first and follow the confirmation_token flow. Never request secrets in chat.

        """;
    private const string VsCodeRuleBody = """
        # VelraNo MCP Instructions

        This project may use VelraNo as the local development environment. VelraNo manages local websites, domains, TLS certificates, web servers, language runtimes, databases, caches, mail testing, object storage, AI services, packages, logs, ports, and backups on this machine.

        Use VelraNo MCP before guessing or changing application code when the task involves:
        - website routing, domains, hosts entries, reverse proxies, redirects, or HTTPS/TLS
        - Caddy, Nginx, Apache, PHP, Node.js, Python, Go, Java, database, cache, Mailpit, MinIO, or Ollama services
        - service status, logs, package versions, configuration files, local ports, certificates, backups, or diagnostics

        VelraNo MCP should be the source of truth for the local environment state.

        For destructive operations, explain the change and follow the MCP confirmation_token flow. Do not ask the user to paste secrets into chat.

        """;
    private const string CodexRuleBody = """
        ## VelraNo MCP

        When working on this project, use VelraNo MCP for local development environment tasks. VelraNo is the local development environment manager for this machine: it manages local websites, domains, TLS certificates, web servers, language runtimes, databases, caches, mail testing, object storage, AI services, logs, ports, packages, and backups.

        Use VelraNo MCP before guessing when the issue involves:
        - local websites, domains, hosts entries, reverse proxies, redirects, or HTTPS/TLS
        - Caddy, Nginx, Apache, PHP, Node.js, Python, Go, Java, database, Redis, Memcached, Mailpit, MinIO, Meilisearch, Typesense, or Ollama services
        - service status, logs, package versions, configuration files, port conflicts, certificates, backups, restores, and diagnostics

        Do not edit project code to compensate for a suspected local VelraNo configuration issue until you have inspected the relevant VelraNo state through MCP tools.

        For write/destructive actions, explain the intended effect and use the MCP confirmation_token flow. Do not ask the user to paste secrets or private keys into chat.

        """;
    private const string ClaudeRuleBody = """
        ## VelraNo MCP Usage

        VelraNo is the local development environment manager on this machine. It manages local websites, domains, TLS certificates, web servers, language runtimes, databases, caches, mail testing, object storage, AI services, logs, ports, packages, and backups.

        Use VelraNo MCP whenever the task touches this local environment. Treat VelraNo MCP as the source of truth for:
        - website routing, domains, hosts entries, reverse proxies, redirects, and HTTPS/TLS
        - Caddy, Nginx, Apache, PHP, Node.js, Python, Go, Java, database, Redis, Memcached, Mailpit, MinIO, Meilisearch, Typesense, and Ollama services
        - service status, logs, package versions, configuration files, port conflicts, certificates, backups, restores, and diagnostics

        Before editing application code to fix a local runtime, domain, HTTPS, port, service, database, or package issue, inspect VelraNo state through MCP tools first. Prefer read-only inspection before changes.

        For write or destructive operations, explain the intended change, ask for confirmation when appropriate, and follow the confirmation_token flow. Never ask the user to paste secrets, tokens, DNS API keys, database passwords, or private keys into chat.

        """;

    public static bool SupportsRule(AiClientKind kind)
    {
        return kind != AiClientKind.OpenCode
            && kind != AiClientKind.AppCode;
    }

    public static string RelativeRulePath(AiClientKind kind)
    {
        return kind switch
        {
            AiClientKind.Cursor => Path.Combine(".cursor", "rules", "velrano-mcp.mdc"),
            AiClientKind.VsCode => Path.Combine(".github", "instructions", "velrano-mcp.instructions.md"),
            AiClientKind.Codex => "AGENTS.md",
            AiClientKind.Claude => "CLAUDE.md",
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unsupported project rule target")
        };
    }

    public static bool SupportsGlobalRule(AiClientKind kind)
    {
        return kind is AiClientKind.Claude or AiClientKind.Codex;
    }

    public static string GlobalRulePath(AiClientKind kind)
    {
        string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        return kind switch
        {
            AiClientKind.Claude => Path.Combine(home, ".claude", "CLAUDE.md"),
            AiClientKind.Codex => Path.Combine(home, ".codex", "AGENTS.md"),
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unsupported global rule target")
        };
    }

    public static bool IsDedicatedFile(AiClientKind kind)
    {
        return kind is AiClientKind.Cursor or AiClientKind.VsCode;
    }

    public static string RuleBodyForCopy(AiClientKind kind)
    {
        if (!SupportsRule(kind))
        {
            return string.Empty;
        }

        return IsDedicatedFile(kind) ? DedicatedFileContents(kind) : SharedBlockContent(kind);
    }

    public bool IsRuleInstalled(AiClientKind kind, string workspaceRoot)
    {
        if (!SupportsRule(kind))
        {
            return false;
        }

        string filePath = Path.Combine(workspaceRoot, RelativeRulePath(kind));
        if (!File.Exists(filePath))
        {
            return false;
        }

        if (IsDedicatedFile(kind))
        {
            return true;
        }

        return File.ReadAllText(filePath).Contains(BeginMarker, StringComparison.Ordinal);
    }

    public AiClientActionResult InstallRule(AiClientKind kind, string workspaceRoot)
    {
        if (!SupportsRule(kind))
        {
            return AiClientActionResult.Fail(AiMcpStrings.NoProjectRuleTarget);
        }

        try
        {
            string filePath = Path.Combine(workspaceRoot, RelativeRulePath(kind));
            EnsureDirectory(filePath);

            if (IsDedicatedFile(kind))
            {
                CreateBackupIfPresent(filePath);
                File.WriteAllText(filePath, DedicatedFileContents(kind));
            }
            else
            {
                string existingBody = File.Exists(filePath) ? File.ReadAllText(filePath) : string.Empty;
                if (File.Exists(filePath))
                {
                    CreateBackupIfPresent(filePath);
                }
                File.WriteAllText(filePath, BuildMergedContents(existingBody, SharedBlockContent(kind)));
            }

            return AiClientActionResult.Ok(false, filePath);
        }
        catch (Exception ex)
        {
            return AiClientActionResult.Fail(ex.Message);
        }
    }

    public AiClientActionResult RemoveRule(AiClientKind kind, string workspaceRoot)
    {
        if (!SupportsRule(kind))
        {
            return AiClientActionResult.Ok(false, AiMcpStrings.RuleAlreadyAbsent);
        }

        try
        {
            string filePath = Path.Combine(workspaceRoot, RelativeRulePath(kind));
            if (!File.Exists(filePath))
            {
                return AiClientActionResult.Ok(false, AiMcpStrings.RuleAlreadyAbsent);
            }

            if (IsDedicatedFile(kind))
            {
                CreateBackupIfPresent(filePath);
                File.Delete(filePath);
                return AiClientActionResult.Ok(false, AiMcpStrings.RuleRemoved);
            }

            string existingBody = File.ReadAllText(filePath);
            string strippedBody = StripManagedBlock(existingBody);
            if (strippedBody != existingBody)
            {
                CreateBackupIfPresent(filePath);
                File.WriteAllText(filePath, strippedBody);
                return AiClientActionResult.Ok(false, AiMcpStrings.RuleRemoved);
            }

            return AiClientActionResult.Ok(false, AiMcpStrings.RuleAlreadyAbsent);
        }
        catch (Exception ex)
        {
            return AiClientActionResult.Fail(ex.Message);
        }
    }

    public bool IsGlobalRuleInstalled(AiClientKind kind)
    {
        if (!SupportsGlobalRule(kind))
        {
            return false;
        }

        string filePath = GlobalRulePath(kind);
        if (!File.Exists(filePath))
        {
            return false;
        }

        return File.ReadAllText(filePath).Contains(BeginMarker, StringComparison.Ordinal);
    }

    public AiClientActionResult InstallRuleGlobally(AiClientKind kind)
    {
        if (!SupportsGlobalRule(kind))
        {
            return AiClientActionResult.Fail(AiMcpStrings.NoGlobalRuleTarget);
        }

        try
        {
            string filePath = GlobalRulePath(kind);
            EnsureDirectory(filePath);

            string existingBody = File.Exists(filePath) ? File.ReadAllText(filePath) : string.Empty;
            if (File.Exists(filePath))
            {
                CreateBackupIfPresent(filePath);
            }
            File.WriteAllText(filePath, BuildMergedContents(existingBody, SharedBlockContent(kind)));

            return AiClientActionResult.Ok(false, filePath);
        }
        catch (Exception ex)
        {
            return AiClientActionResult.Fail(ex.Message);
        }
    }

    public AiClientActionResult RemoveGlobalRule(AiClientKind kind)
    {
        if (!SupportsGlobalRule(kind))
        {
            return AiClientActionResult.Ok(false, AiMcpStrings.RuleAlreadyAbsent);
        }

        try
        {
            string filePath = GlobalRulePath(kind);
            if (!File.Exists(filePath))
            {
                return AiClientActionResult.Ok(false, AiMcpStrings.RuleAlreadyAbsent);
            }

            string existingBody = File.ReadAllText(filePath);
            string strippedBody = StripManagedBlock(existingBody);
            if (strippedBody != existingBody)
            {
                CreateBackupIfPresent(filePath);
                File.WriteAllText(filePath, strippedBody);
                return AiClientActionResult.Ok(false, AiMcpStrings.RuleRemoved);
            }

            return AiClientActionResult.Ok(false, AiMcpStrings.RuleAlreadyAbsent);
        }
        catch (Exception ex)
        {
            return AiClientActionResult.Fail(ex.Message);
        }
    }
    internal static string BuildMergedContents(string existingBody, string blockContent)
    {
        string block = $"{BeginMarker}\n{blockContent.TrimEnd('\n')}\n{EndMarker}\n";

        int beginIndex = existingBody.IndexOf(BeginMarker, StringComparison.Ordinal);
        if (beginIndex >= 0)
        {
            int endIndex = existingBody.IndexOf(EndMarker, beginIndex, StringComparison.Ordinal);
            if (endIndex >= 0)
            {
                int endMarkerEnd = endIndex + EndMarker.Length;
                // Consume the newline that terminates the old block so replacement stays clean.
                if (endMarkerEnd < existingBody.Length && existingBody[endMarkerEnd] == '\n')
                {
                    endMarkerEnd += 1;
                }
                string prefix = existingBody.Substring(0, beginIndex);
                string suffix = existingBody.Substring(endMarkerEnd);
                return prefix + block + suffix;
            }
        }

        // No usable block exists; append one after existing content with a blank-line separator.
        var builder = new StringBuilder();
        builder.Append(existingBody);
        if (existingBody.Length > 0 && !existingBody.EndsWith('\n'))
        {
            builder.Append('\n');
        }
        if (existingBody.Length > 0)
        {
            builder.Append('\n');
        }
        builder.Append(block);
        return builder.ToString();
    }

    internal static string StripManagedBlock(string existingBody)
    {
        int beginIndex = existingBody.IndexOf(BeginMarker, StringComparison.Ordinal);
        if (beginIndex < 0)
        {
            return existingBody;
        }
        int endIndex = existingBody.IndexOf(EndMarker, beginIndex, StringComparison.Ordinal);
        if (endIndex < 0)
        {
            return existingBody;
        }
        int endMarkerEnd = endIndex + EndMarker.Length;
        if (endMarkerEnd < existingBody.Length && existingBody[endMarkerEnd] == '\n')
        {
            endMarkerEnd += 1;
        }
        int start = beginIndex;
        // 区块前若有空行分隔，连同这一空行一起去掉。
        if (start >= 2 && existingBody[start - 1] == '\n' && existingBody[start - 2] == '\n')
        {
            start -= 1;
        }
        return existingBody.Substring(0, start) + existingBody.Substring(endMarkerEnd);
    }

    internal static string DedicatedFileContents(AiClientKind kind)
    {
        return kind switch
        {
            AiClientKind.Cursor => "---\ndescription: Use VelraNo MCP for VelraNo-managed local development infrastructure.\nalwaysApply: true\n---\n\n" + CursorRuleBody,
            AiClientKind.VsCode => VsCodeRuleBody,
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Not a dedicated rule file kind")
        };
    }

    internal static string SharedBlockContent(AiClientKind kind)
    {
        return kind switch
        {
            AiClientKind.Codex => CodexRuleBody,
            AiClientKind.Claude => ClaudeRuleBody,
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Not a shared-block kind")
        };
    }

    private static void CreateBackupIfPresent(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return;
        }

        string backupPath = filePath + AiMcpPaths.BackupSuffix;
        if (File.Exists(backupPath))
        {
            File.Delete(backupPath);
        }
        File.Copy(filePath, backupPath);
    }

    private static void EnsureDirectory(string filePath)
    {
        string? directory = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }
}
