/*
 * Manages editable copies of config files in a brace-and-semicolon style, with sections opened and
 * closed by markers and directives ending in a terminator. InitEditVersionConfFile copies the work
 * file to an edit path, and WriteBackToWorkCopy copies it back. In between, ReadConf turns each
 * line into a ConfItem through ParseLine. GetValueByKey and SetValueByKey then read or change
 * values in that list, and WriteConfLinesToConfFile rebuilds the text from each item's parts.
 * Failures are logged or printed rather than thrown, so callers get an empty list, a partial list
 * or an unchanged file.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using VelraNo.Utils;

namespace VelraNo.Models;

public class ConfEditor
{
    /// <summary>
    /// 初始化编辑版本的配置文件（创建副本）
    /// </summary>
    /// <param name="confFilePath">原始配置文件路径</param>
    /// <param name="fileExtention">文件扩展名，默认为.conf</param>
    /// <returns>编辑副本的完整路径</returns>
    public static string InitEditVersionConfFile(string confFilePath, string fileExtention = ".conf")
    {
        //拿到编辑文件磁盘路径
        string editConfFilePath = confFilePath.Replace(fileExtention, Variables.EDIT_CONF_FILE_CHAR + fileExtention);

        //直接复制工作文件到编辑文件
        try
        {
            // Overwrite is enabled, so any earlier edit copy is replaced by a fresh copy of the
            // work file.
            File.Copy(confFilePath, editConfFilePath, true);
        }
        catch (Exception ex)
        {
            DebugLog.Log("复制文件失败:" + ex.Message, "ConfEditor.InitEditVersionConfFile", Variables.LogLevelError);
        }

        // The edit path is returned even when the copy failed and only a log entry was written, so
        // the file may not exist at that path.
        return editConfFilePath;
    }

    /// <summary>
    /// 将编辑版本的内容回写结果到工作版本
    /// </summary>
    /// <param name="editConfFilePath">编辑版本配置文件路径</param>
    public static void WriteBackToWorkCopy(string editConfFilePath)
    {
        // The work path is derived before the existence check, by replacing the edit marker with
        // Variables.CONF_NO_VALUE.
        string confFilePath = editConfFilePath.Replace(Variables.EDIT_CONF_FILE_CHAR, Variables.CONF_NO_VALUE);

        if (!File.Exists(editConfFilePath))
        {
            DebugLog.Log("无法写回，编辑文件不存在: " + editConfFilePath, "ConfEditor.WriteBackToWorkCopy", Variables.LogLevelError);
            return;
        }

        try
        {
            // Overwrites the work file; on failure it is left as it was.
            File.Copy(editConfFilePath, confFilePath, true);
        }
        catch (Exception ex)
        {
            DebugLog.Log("复制文件失败:" + ex.Message, "ConfEditor.WriteBackToWorkCopy", Variables.LogLevelError);
        }
    }

    /// <summary>
    /// 解析配置文件为配置项列表
    /// </summary>
    /// <param name="confFilePath">配置文件路径</param>
    /// <returns>配置项列表</returns>
    public static List<ConfItem> ReadConf(string confFilePath)
    {
        List<ConfItem> confLines = new List<ConfItem>();

        try
        {
            //判断文件是否存在
            if (!File.Exists(confFilePath))
            {
                DebugLog.Log("文件不存在:" + confFilePath, "ConfEditor.ReadConf", Variables.LogLevelError);
                return confLines;
            }

            //按行读取文件
            using (StreamReader reader = new StreamReader(confFilePath))
            {
                string? line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Every raw line becomes exactly one item, blank lines and comments included,
                    // so item order matches line order for later rewriting.
                    confLines.Add(ParseLine(line, Variables.INI_LINE_END));
                }
            }
        }
        catch (Exception ex)
        {
            DebugLog.Log("读取文件失败:" + ex.Message, "ConfEditor.ReadConf", Variables.LogLevelError);
            // If reading fails midway, the items parsed before the error are still returned.
            return confLines;
        }

        return confLines;
    }

    /// <summary>
    /// 解析配置文件行
    /// </summary>
    /// <param name="line">配置文件行</param>
    /// <param name="endChar">行结束符</param>
    /// <returns>配置项</returns>
    public static ConfItem ParseLine(string line, string endChar = ";")
    {
        ConfItem confLine = new ConfItem();
        // The untouched line is kept in RawText; the other fields hold the pieces that
        // WriteConfLinesToConfFile joins back together.
        confLine.RawText = line;
        confLine.EndChar = endChar;

        //去掉首尾空白
        string trimmed = line.Trim();

        //判断是否为空行
        if (trimmed.Length == 0)
        {
            confLine.Type = ConfItemType.Empty;
            confLine.Key = string.Empty;
            confLine.Value = string.Empty;
            confLine.Wrap = string.Empty;
            confLine.Indent = string.Empty;
            confLine.EndChar = string.Empty;
        }

        //判断是否为注释行
        else if (trimmed.StartsWith(Variables.NOTE_CHAR))
        {
            // Comment, section-start and section-end lines keep the whole original line,
            // indentation included, in Value and clear the other parts, so they are written back
            // unchanged.
            confLine.Type = ConfItemType.Comment;
            confLine.EndChar = string.Empty;
            confLine.Key = string.Empty;
            confLine.Value = line;
            confLine.Wrap = string.Empty;
            confLine.Indent = string.Empty;
        }

        //判断是否为配置分节开始
        else if (trimmed.Contains(Variables.NGINX_SECTION_START))
        {
            // Any line containing the start marker counts as a section start, even one with a
            // directive before it, because this check runs before the plain-directive branch.
            confLine.Type = ConfItemType.SectionStart;
            confLine.Key = string.Empty;
            confLine.Value = line;
            confLine.Wrap = string.Empty;
            confLine.EndChar = string.Empty;
            confLine.Indent = string.Empty;
        }

        //判断是否为配置分节结束
        else if (trimmed.Contains(Variables.NGINX_SECTION_END))
        {
            confLine.Type = ConfItemType.SectionEnd;
            confLine.Key = string.Empty;
            confLine.Value = line;
            confLine.Wrap = string.Empty;
            confLine.EndChar = string.Empty;
            confLine.Indent = string.Empty;
        }

        //普通配置行
        else
        {
            confLine.Type = ConfItemType.Common;

            //去掉行尾的结束符
            string content = trimmed.EndsWith(endChar) ? trimmed.Substring(0, trimmed.Length - endChar.Length).Trim() : trimmed;
            // Clearing EndChar stops the writer from adding a terminator that the line never had.
            if (!trimmed.EndsWith(endChar)) confLine.EndChar = string.Empty;

            // 查找第一个空格，分割 key 和 value
            // 例如：worker_processes  auto  -> key="worker_processes", value="auto"
            int spaceIdx = content.IndexOf(' ');

            // Content is already trimmed, so the index is never 0; a tab-separated line has no
            // space and goes to the no-value branch with the whole text as Key. Example: "
            // worker_processes  auto;" gives Key "worker_processes" at index 16, Value "auto" once
            // the extra space is trimmed, and Indent "    ".
            if (spaceIdx > 0) 
            {
                confLine.Key = content.Substring(0, spaceIdx);
                string valueRaw = content.Substring(spaceIdx + 1).Trim();

                // 判断是否被引号包裹
                if ((valueRaw.StartsWith(Variables.CONF_WRAP_CHAR3) && valueRaw.EndsWith(Variables.CONF_WRAP_CHAR3)) ||
                    (valueRaw.StartsWith(Variables.CONF_WRAP_CHAR1) && valueRaw.EndsWith(Variables.CONF_WRAP_CHAR1)))
                {
                    // Only the opening quote is stored in Wrap; the writer puts the same character
                    // on both sides of Value.
                    confLine.Wrap = valueRaw.Substring(0, 1);
                    confLine.Value = valueRaw.Substring(1, valueRaw.Length - 2);
                }
                else
                {
                    confLine.Wrap = String.Empty;
                    confLine.Value = valueRaw;
                }

                confLine.SplitChar = Variables.CONF_SPLIT_CHAR;
            }
            else 
            {
                // 没有值的情况
                confLine.Key = content;
                confLine.Value = string.Empty;
                confLine.Wrap = string.Empty;
            }
            
            //获取行缩进
            confLine.Indent = GeIndent(line);
        }

        return confLine;
    }

    /// <summary>
    /// 将配置项写回到配置文件
    /// </summary>
    /// <param name="confFilePath">目标路径</param>
    /// <param name="confLines">配置项列表</param>
    public static void WriteConfLinesToConfFile(string confFilePath, List<ConfItem> confLines)
    {
        StringBuilder confStrBuilder = new StringBuilder();

        try
        {
            foreach (ConfItem confLine in confLines)
            {
                // Each line is rebuilt as indent, key, separator, quote, value, quote and
                // terminator, and parts that were cleared add nothing.
                confStrBuilder.AppendLine($"{confLine.Indent}{confLine.Key}{confLine.SplitChar}{confLine.Wrap}{confLine.Value}{confLine.Wrap}{confLine.EndChar}");
            }

            // 使用 UTF-8 无BOM 写入文件
            File.WriteAllText(confFilePath, confStrBuilder.ToString(), new UTF8Encoding(false));
        }
        catch (Exception ex)
        {
            // Errors go to the console, not DebugLog, and the target file may be left unwritten.
            Console.WriteLine(ex.ToString());
        }
    }

    /// <summary>
    /// 获取原始行行首的空白
    /// </summary>
    public static string GeIndent(string line)
    {
        if (string.IsNullOrEmpty(line))
        {
            return string.Empty;
        }

        int count = 0;
        // Counts every leading whitespace character, tabs included, so the original indentation is
        // reproduced exactly.
        while (count < line.Length && char.IsWhiteSpace(line[count]))
        {
            count++;
        }

        return line.Substring(0, count);
    }

    /// <summary>
    /// 根据配置项Key获取Value
    /// </summary>
    /// <param name="key">Key</param>
    /// <param name="confLines">conf列表</param>
    /// <returns>Value</returns>
    public static string GetValueByKey(string key, List<ConfItem> confLines)
    {
        string value = Variables.CONF_NO_VALUE;

        foreach (ConfItem confLine in confLines)
        {
            // Matching ignores case and stops at the first hit. Empty, comment and section lines
            // have an empty Key, so an empty search key matches the first of them.
            if (confLine.Key.ToLower() == key.ToLower())
            {
                value = confLine.Value;
                break;
            }
        }

        // Variables.CONF_NO_VALUE is returned when no key matches.
        return value;
    }

    /// <summary>
    /// 根据配置项Key设置Value
    /// </summary>
    /// <param name="key">Key</param>
    /// <param name="value">Value</param>
    /// <param name="confLines">confLines</param>
    /// <returns>修改后的confLines</returns>
    public static List<ConfItem> SetValueByKey(string key, string value, List<ConfItem> confLines)
    {
        foreach (ConfItem confLine in confLines)
        {
            if (confLine.Key.ToLower() == key.ToLower())
            {
                // The item is changed in place and only the first match is updated; if the key is
                // missing, nothing is added.
                confLine.Value = value;
                break;
            }
        }
        // The list returned is the same instance that was passed in.
        return confLines;
    }
}
