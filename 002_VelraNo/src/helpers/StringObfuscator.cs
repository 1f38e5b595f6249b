using System;
using System.Collections.Generic;
using System.Text;

namespace VelraNo.Helpers
{
    /// <summary>
    /// 字符串加解扰器：
    /// 第一步：将字符串拆分为多个段，对每段进行多次异或，
    ///         并将所有段异或后的内容以 Base64 形式存储在一个列表中。
    /// 第二步：提供原样还原的方法。
    /// </summary>
    public class StringObfuscator
    {
        // 用于异或扰乱的密钥
        private readonly byte _firstKey = 43;
        private readonly byte _key = 197;
        private readonly int _segmentCount = 5;

        /// <summary>
        /// 扰码函数：将输入字符串拆分为段，对每段进行多次异或扰乱，并以 Base64 列表返回。
        /// </summary>
        /// <param name="input">原始字符串</param>
        /// <returns>扰乱后的字符串列表</returns>
        public List<string> Obfuscate(string input)
        {
            List<string> obfuscatedList = new List<string>();

            // 将字符串拆分为多个段，本示例默认拆分为 5 段
            int segmentCount = _segmentCount;
            int defaultSegments = Math.Max(input.Length / segmentCount, 1);

            int index = 0;
            while (index < input.Length)
            {
                int take = Math.Min(index + defaultSegments, input.Length);
                string segment = input.Substring(index, take - index);
                index = take;

                // 对每段进行扰乱：转为 UTF8 字节数组后进行多次异或
                byte[] segmentBytes = ObfuscateSegment(segment);

                // 将扰乱后的该段转为 Base64 字符串后添加到列表中（便于存储和传输）
                string obfuscatedSegment = Convert.ToBase64String(segmentBytes);
                obfuscatedList.Add(obfuscatedSegment);
            }

            return obfuscatedList;
        }

        /// <summary>
        /// 扰码单段字符串
        /// </summary>
        private byte[] ObfuscateSegment(string seg)
        {
            byte[] data = Encoding.UTF8.GetBytes(seg);
            // 依次进行三轮异或
            byte[] round1 = new byte[data.Length];
            byte[] round2 = new byte[data.Length];
            byte[] result = new byte[data.Length];

            for (int i = 0; i < data.Length; i++)
            {
                round1[i] = (byte)(data[i] ^ _firstKey);
            }

            for (int i = 0; i < round1.Length; i++)
            {
                round2[i] = (byte)(round1[i] ^ _key);
            }

            for (int i = 0; i < round2.Length; i++)
            {
                result[i] = (byte)(round2[i] ^ 0x8D);
            }

            return result;
        }

        /// <summary>
        /// 解混淆（反向操作）：将扰乱后的列表还原为原始字符串。
        /// </summary>
        /// <param name="obfuscatedArray">经过 Obfuscate 方法处理后的字符串列表</param>
        /// <returns>解密还原后的原始字符串</returns>
        public string Deobfuscate(List<string> obfuscatedArray)
        {
            List<string> resultSegments = new List<string>();

            // 依次处理每个扰乱后的段（Base64 编码字符串）
            foreach (string obfuscatedSegment in obfuscatedArray)
            {
                try
                {
                    byte[] segmentBytes = Convert.FromBase64String(obfuscatedSegment);
                    // 解扰单段：按与加密相反的顺序执行相同的异或即可还原。
                    string originalSegment = DeobfuscateSegment(segmentBytes);
                    resultSegments.Add(originalSegment);
                }
                catch (FormatException)
                {
                    // Base64 解析失败的段被跳过
                }
            }

            // 将所有解密后的段拼接成还原后的原始字符串
            return string.Join( daa.eqy.Px(), resultSegments );
        }

        /// <summary>
        /// 解扰单段字符串
        /// </summary>
        private string DeobfuscateSegment(byte[] data)
        {
            // 解密需要按与加密相反的顺序执行三轮异或。
            byte[] round1 = new byte[data.Length];
            byte[] round2 = new byte[data.Length];
            byte[] result = new byte[data.Length];

            // 第一步：逆向还原第三轮异或
            for (int i = 0; i < data.Length; i++)
            {
                round1[i] = (byte)(data[i] ^ 0x8D);
            }

            // 第二步：逆向还原第二轮异或
            for (int i = 0; i < round1.Length; i++)
            {
                round2[i] = (byte)(round1[i] ^ _key);
            }

            // 第三步：逆向还原第一轮异或
            for (int i = 0; i < round2.Length; i++)
            {
                result[i] = (byte)(round2[i] ^ _firstKey);
            }

            // 最后将解混淆后的字节数组转换回原始字符串
            return Encoding.UTF8.GetString(result);
        }

        /// <summary>
        /// 用 XOR 对字符串进行混淆（加密）。
        /// </summary>
        /// <param name="input">原始字符串</param>
        /// <param name="key">异或使用的密钥</param>
        /// <returns>返回 Base64 编码的混淆后字符串</returns>
        public string XORObfuscate(string input, byte[] key)
        {
            byte[] data = Encoding.UTF8.GetBytes(input);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (byte)(data[i] ^ key[i % key.Length]);
            }
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// 用 XOR 对混淆后的字符串进行去混淆（解密）。
        /// </summary>
        /// <param name="obfuscated">Base64 编码的混淆字符串</param>
        /// <param name="key">异或使用的密钥</param>
        /// <returns>返回解密后的原始字符串</returns>
        public string XORDeobfuscate(string obfuscated, byte[] key)
        {
            byte[] data = Convert.FromBase64String(obfuscated);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (byte)(data[i] ^ key[i % key.Length]);
            }
            return Encoding.UTF8.GetString(data);
        }
    }
}
