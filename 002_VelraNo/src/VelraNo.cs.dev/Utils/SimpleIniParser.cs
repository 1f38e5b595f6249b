/*
 * Reads an INI file into case-insensitive section and key maps, lets callers get, set or clear
 * values, and writes the maps back under a comment header. Load rebuilds the maps from scratch,
 * skipping blank lines, lines starting with ';' or '#', and key=value lines before the first
 * section header.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace VelraNo.Utils
{
    public class SimpleIniParser
    {
        /// <summary>
        /// Both levels use OrdinalIgnoreCase, so [Main] and [main], or Key and KEY, reach the same
        /// entry.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _ini = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public SimpleIniParser(string filePath)
        {
            Load(filePath);
        }

        public void Load(string filePath)
        {
            _ini.Clear();
            string currentSection = null;

            foreach (var line in File.ReadAllLines(filePath))
            {
                var trimmed = line.Trim();
                if (string.IsNullOrWhiteSpace(trimmed) || trimmed.StartsWith(';') || trimmed.StartsWith('#'))
                    continue;

                if (trimmed.StartsWith('[') && trimmed.EndsWith(']'))
                {
                    // Only the outer brackets are removed, so "[ a ]" names section " a " with its
                    // spaces.
                    currentSection = trimmed.Substring(1, trimmed.Length - 2);
                    if (!_ini.ContainsKey(currentSection))
                        _ini[currentSection] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                }
                else
                {
                    int idx = trimmed.IndexOf('=');
                    // Splitting at the first '=' turns "a=b=c" into key a and value b=c; lines
                    // whose '=' is first or missing are skipped.
                    if (idx > 0 && currentSection != null)
                    {
                        string key = trimmed.Substring(0, idx).Trim();
                        string value = trimmed.Substring(idx + 1).Trim();
                        // 类似 PHP 的重复键处理
                        if (_ini[currentSection].ContainsKey(key))
                        {
                            // Example: x=1 then x=2 stores "1\nx=2", which Save writes as the two
                            // lines x=1 and x=2.
                            _ini[currentSection][key] = _ini[currentSection][key] + "\n" + key +"=" + value; // 以换行方式追加重复项
                        }
                        else
                        {
                            _ini[currentSection][key] = value;
                        }
                    }
                }
            }
        }

        public void Save(string filePath)
        {
            // StreamWriter replaces any existing file, and the embedded \n in the last header line
            // leaves a blank line before the first section.
            using var sw = new StreamWriter(filePath);
            sw.WriteLine("; VelraNo INI 配置文件 ");
            sw.WriteLine("; 请妥善保管好此文件以备还原使用 ");
            sw.WriteLine("; 本文件属于系统内部重要文件，请勿删除 ");
            sw.WriteLine($"; Generated on {DateTime.Now.ToLocalTime()}\n");

            foreach (var section in _ini)
            {
                sw.WriteLine($"[{section.Key}]");
                foreach (var kv in section.Value)
                {
                    sw.WriteLine(kv.Key + "=" + kv.Value);
                }
                sw.WriteLine();
            }
        }

        /// <summary>
        /// Returns defaultValue when the section or the key is absent; a duplicated key returns the
        /// combined multi-line string.
        /// </summary>
        public string GetValue(string section, string key, string defaultValue = null)
        {
            if (_ini.TryGetValue(section, out var kv) && kv.TryGetValue(key, out string val))
                return val;
            return defaultValue;
        }

        public void SetValue(string section, string key, string value)
        {
            if (!_ini.ContainsKey(section))
                _ini[section] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _ini[section][key] = value;
        }

        /// <summary>
        /// 清空指定 ini 节点的所有内容
        /// </summary>
        public void ClearNode(string section)
        {
            if (!_ini.ContainsKey(section))
                _ini[section] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // The section is always replaced with an empty map, so a section that did not exist is
            // created and Save writes it as a bare header.
            _ini[section] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
    }
}
