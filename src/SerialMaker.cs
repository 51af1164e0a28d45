/*
 * Derives a serial from a name: the lowercased name, wrapped on both sides with a fixed word, is
 * MD5-hashed and the first 15 hex digits are kept.
 */
using System;
using System.Security.Cryptography;

namespace tubetilla
{
    class SerialMaker
    {
        public static string Get(String input)
        {
            input = input.ToLower();
            String result = GetMd5("tubetilla" + input + "tubetilla");
            return result.Substring(0, 15);
        }

        static string GetMd5(string input)
        {
            MD5 md5Hash = MD5.Create();

            byte[] data = md5Hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));

            System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();

            for (int i = 0; i < data.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, giving 32 characters for MD5's 16
                // bytes.
                sBuilder.Append(data[i].ToString("x2"));
            }

            return sBuilder.ToString();
        }
    }
}
